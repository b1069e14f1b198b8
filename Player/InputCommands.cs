using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace Player
{
    /// <summary>
    /// A user's input, one command a line, doing what the page prefabs' buttons, fields, toggles and sliders and the
    /// input device do in the Unity player, and the screen as a user reads it:
    ///   frames N                       run N frames
    ///   press Type.Method [argument]   call the handler Method on the active Type (or click its Button / invoke its UnityEvent field;
    ///                                  OnClick/OnPress: the message NGUI sends a tapped widget)
    ///   type Type.path text            type text into the InputField (or set the Text) the path of fields reaches
    ///   toggle Type.path on|off        set the Toggle the path reaches
    ///   slide Type.path value          set the Slider (or NGUI UISlider) the path reaches
    ///   slide Type.path low high       drag the handles of the range slider (MinMaxSlider) the path reaches to low and high
    ///   key KeyCode                    hold the key down for one frame (Escape is the back button)
    ///   tap Type.path [x y [N]]        the pointer goes down on the object (at screen point x y; held N frames) and up: a tap
    ///   drag Type.path x1 y1 x2 y2 [N] the pointer goes down at x1 y1 (held N frames first), drags to x2 y2 and goes up
    ///                                  (OnDrag/OnEndDrag: the handlers a prefab's EventTrigger hands a drag to)
    ///   link URL                       the platform hands the game a link the player opened (DeepLinkListener.OnDeepLink)
    ///   push JSON                      the player opens a push notification (its Pushwoosh payload): the app resumes with it
    ///   screen                         the pages MenuManager has open, top first, and what the active ones show; the gameplay menus open
    /// Type may be written Type[label]: the active one that shows the label (a tab or menu button by what it says).
    /// press, type, toggle and slide each take one frame: the input lands, then the frame runs; frames take their time
    /// (FrameTime each), as on the player, so that answers from the network come in step. A line that reaches
    /// nothing says why and the input goes on; '#' lines are comments.
    /// </summary>
    public sealed class InputCommands
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly string[] NguiMessages = { "OnPress", "OnClick" };

        readonly Action<string> output;
        readonly Type[] componentTypes = new[] { Assembly.Load("Assembly-CSharp"), typeof(GameObject).Assembly }
            .SelectMany(a => a.GetTypes()).Where(t => typeof(Component).IsAssignableFrom(t)).ToArray();

        public InputCommands(Action<string> output)
        {
            this.output = output;
        }

        /// <summary>Does one line; false once the game has asked to quit (Application.Quit).</summary>
        public bool Do(string line)
        {
            line = line.TrimEnd('\r');
            string trimmed = line.Trim();
            if (trimmed.Length == 0 || trimmed.StartsWith("#")) return !EngineLoop.QuitRequested;

            output("> " + trimmed);
            string verb = Word(line.TrimStart(), out string rest);
            switch (verb)
            {
                case "frames": Frames(rest); break;
                case "press": Press(rest); break;
                case "type": TypeInto(rest); break;
                case "toggle": SetToggle(rest); break;
                case "slide": SetSlider(rest); break;
                case "key": HoldKey(rest); break;
                case "tap": TapAt(rest); break;
                case "drag": DragAt(rest); break;
                case "link": OpenLink(rest); break;
                case "push": OpenPush(rest); break;
                case "screen": ShowScreen(); break;
                default: output("unknown command '" + verb + "' (frames, press, type, toggle, slide, key, tap, drag, link, push, screen)"); break;
            }
            if (!EngineLoop.QuitRequested) return true;
            output("the game quit (Application.Quit)");
            EngineLoop.Run(0);
            return false;
        }

        void Frames(string rest)
        {
            if (!int.TryParse(rest.Trim(), out int frames) || frames < 0) { output("frames needs a number of frames, not '" + rest.Trim() + "'"); return; }
            for (int i = 0; i < frames && !EngineLoop.QuitRequested; i++) Frame(EngineLoop.Step);
        }

        static readonly Stopwatch pace = Stopwatch.StartNew();
        static double nextFrameAt, lastFrameAt = -1;

        /// <summary>
        /// One frame, taking its time (FrameTime) as the player does, so the network and the devices keep pace: frames
        /// keep to the display's rate, and one after a slow frame takes its whole time too (a display runs no frames
        /// faster to catch up); the game time a frame advances is the real time since the frame before began, as the
        /// engine measures its deltaTime (at most its maximumDeltaTime, a third of a second). So the game's clock and
        /// its waits counted in frames keep to the input, which plays in real time.
        /// </summary>
        static void Frame(Action step)
        {
            double now = pace.Elapsed.TotalSeconds;
            if (now > nextFrameAt) nextFrameAt = now;
            float frameTime = EngineLoop.FrameTime;
            if (lastFrameAt >= 0) EngineLoop.FrameTime = (float)Math.Min(now - lastFrameAt, 1.0 / 3.0);
            lastFrameAt = now;
            step();
            EngineLoop.FrameTime = frameTime;
            nextFrameAt += frameTime;
            int left = (int)((nextFrameAt - pace.Elapsed.TotalSeconds) * 1000.0);
            if (left > 0) Thread.Sleep(left);
        }

        void Press(string rest)
        {
            string target = Word(rest, out string argument);
            int dot = target.LastIndexOf('.');
            if (dot < 0) { output("press needs Type.Method, not '" + target + "'"); return; }
            string name = target.Substring(dot + 1);
            object owner = Reach(target.Substring(0, dot), out string why);
            if (owner == null) { output(why); return; }

            List<MethodInfo> handlers = owner.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public)
                .Where(m => m.Name == name && !m.IsGenericMethodDefinition).ToList();
            // A tap on an NGUI widget: NGUI's UICamera sends the object under the finger its OnPress/OnClick messages,
            // which the components take however they declare them.
            if (handlers.Count == 0 && NguiMessages.Contains(name))
                handlers = owner.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic).Where(m => m.Name == name).ToList();
            if (handlers.Count > 0)
            {
                foreach (MethodInfo handler in handlers)
                {
                    if (!Arguments(handler.GetParameters(), argument, owner, out object[] args)) continue;
                    Land(() => { Tap(args); handler.Invoke(handler.IsStatic ? null : owner, args); });
                    return;
                }
                output(owner.GetType().Name + "." + name + " takes " + string.Join(" or ", handlers.Select(Signature).ToArray()) +
                       ", not " + (argument.Length == 0 ? "no argument" : "'" + argument + "'"));
                return;
            }

            object field = Member(owner, name, out why);
            if (field is Button button)
            {
                if (!button.IsActive() || !button.IsInteractable()) { output(Path(owner, name) + " is not active or not interactable: nothing happens"); return; }
                Land(() => button.OnPointerClick(null));
            }
            else if (field is UnityEventBase unityEvent)
            {
                MethodInfo invoke = unityEvent.GetType().GetMethod("Invoke");
                if (!Arguments(invoke.GetParameters(), argument, owner, out object[] args)) { output(Path(owner, name) + " takes " + Signature(invoke) + ", not '" + argument + "'"); return; }
                Land(() => { Tap(args); invoke.Invoke(unityEvent, args); });
            }
            else
            {
                output(field == null && why != null && why.EndsWith(" is empty") ? why : Path(owner, name) + " is no public method, Button or UnityEvent");
            }
        }

        void TypeInto(string rest)
        {
            string target = Word(rest, out string text);
            object reached = Reach(target, out string why);
            if (reached == null) { output(why); return; }
            InputField field = reached as InputField ?? ComponentOf<InputField>(reached);
            if (field != null)
            {
                if (!field.IsActive() || !field.IsInteractable()) { output(target + " is not active or not interactable: it takes no typing"); return; }
                Land(() =>
                {
                    // What a user's typing does: the field takes the focus from the one that had it, its text
                    // changes, the edit ends.
                    foreach (InputField other in Object.FindObjectsOfType<InputField>())
                        if (other != field && other.isFocused) other.DeactivateInputField();
                    field.ActivateInputField();
                    field.text = text;
                    if (field.isFocused) field.DeactivateInputField();
                    else field.onEndEdit.Invoke(field.text);
                });
                return;
            }
            Text label = reached as Text ?? ComponentOf<Text>(reached);
            if (label != null) { Land(() => label.text = text); return; }
            output(target + " is a " + reached.GetType().Name + ": no InputField or Text to type into");
        }

        void SetToggle(string rest)
        {
            string target = Word(rest, out string value);
            value = value.Trim();
            if (value != "on" && value != "off") { output("toggle needs on or off, not '" + value + "'"); return; }
            UnityEngine.UI.Toggle toggle = Control<UnityEngine.UI.Toggle>(target);
            if (toggle != null) Land(() => toggle.isOn = value == "on");
        }

        void SetSlider(string rest)
        {
            string target = Word(rest, out string value);
            object reached = Reach(target, out string _);
            if ((reached as MinMaxSlider ?? ComponentOf<MinMaxSlider>(reached)) is MinMaxSlider range) { SetRange(target, range, value); return; }
            if (!float.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float number)) { output("slide needs a number, not '" + value.Trim() + "'"); return; }
            // The gameplay's menus are NGUI: their sliders run their onChange as the value changes.
            if (reached is UISlider ngui) { Land(() => ngui.value = number); return; }
            Slider slider = Control<Slider>(target);
            if (slider != null) Land(() => slider.value = number);
        }

        /// <summary>A range slider set as a user drags its handles: each handle whose value changes is dragged, begun and
        /// ended on the slider, the one that would pass the other last; the slider's own setters tell its listeners.</summary>
        void SetRange(string target, MinMaxSlider range, string value)
        {
            string[] words = value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            float low = 0, high = 0;
            if (words.Length != 2 || !float.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out low)
                || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out high) || low > high)
            { output("slide on a range slider needs its lower and upper value, lower first, not '" + value.Trim() + "'"); return; }
            if (!range.isActiveAndEnabled) { output(target + " is not active: nothing happens"); return; }
            var data = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { pointerDrag = range.gameObject };
            Action<Action> drag = move =>
            {
                Send<UnityEngine.EventSystems.IBeginDragHandler>(range.gameObject, h => h.OnBeginDrag(data));
                move();
                Send<UnityEngine.EventSystems.IEndDragHandler>(range.gameObject, h => h.OnEndDrag(data));
            };
            Land(() =>
            {
                bool upperFirst = low > range.UpperValue;
                if (upperFirst && high != range.UpperValue) drag(() => range.UpperValue = high);
                if (low != range.LowerValue) drag(() => range.LowerValue = low);
                if (!upperFirst && high != range.UpperValue) drag(() => range.UpperValue = high);
            });
        }

        void HoldKey(string rest)
        {
            string name = rest.Trim();
            KeyCode key;
            if (!Enum.TryParse(name, true, out key) || name.Length == 0 || char.IsDigit(name[0])) { output("no key named '" + name + "' (e.g. Escape, Return, Space, Tab)"); return; }
            Frame(() => EngineLoop.PressKey(key));
        }

        /// <summary>A tap, as the event system hands it on: the pointer goes down on the object (at the screen point, if
        /// given), the frame runs (and as many more as it is held: a long press), then it goes up and clicks there. Each
        /// event goes to the nearest object, from the one reached up through its parents, that handles it
        /// (ExecuteEvents.ExecuteHierarchy).</summary>
        void TapAt(string rest)
        {
            string target = Word(rest, out string point);
            GameObject go = Pointed(target, point, 3, out Vector2[] at);
            if (go == null) return;
            int held = at.Length > 1 ? (int)at[1].x : 0;
            var data = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current)
                { position = at[0], pressPosition = at[0], clickCount = 1, eligibleForClick = true, pointerPress = go, rawPointerPress = go };
            Land(() => Send<UnityEngine.EventSystems.IPointerDownHandler>(go, h => h.OnPointerDown(data)));
            for (int i = 0; i < held && !EngineLoop.QuitRequested; i++) Frame(EngineLoop.Step);
            Land(() =>
            {
                Send<UnityEngine.EventSystems.IPointerUpHandler>(go, h => h.OnPointerUp(data));
                Send<UnityEngine.EventSystems.IPointerClickHandler>(go, h => h.OnPointerClick(data));
            });
        }

        /// <summary>A drag: the pointer goes down at the first point and is held (N frames, as a long press), the drag
        /// begins there, moves to the second point, ends, and the pointer goes up there (no click).</summary>
        void DragAt(string rest)
        {
            string target = Word(rest, out string points);
            GameObject go = Pointed(target, points, 5, out Vector2[] at);
            if (go == null) return;
            int held = at.Length > 2 ? (int)at[2].x : 0;
            var data = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current)
                { position = at[0], pressPosition = at[0], pointerPress = go, rawPointerPress = go, pointerDrag = go };
            Land(() => Send<UnityEngine.EventSystems.IPointerDownHandler>(go, h => h.OnPointerDown(data)));
            for (int i = 0; i < held && !EngineLoop.QuitRequested; i++) Frame(EngineLoop.Step);
            Land(() => Send<UnityEngine.EventSystems.IBeginDragHandler>(go, h => h.OnBeginDrag(data)));
            Land(() =>
            {
                data.delta = at[1] - data.position;
                data.position = at[1];
                Send<UnityEngine.EventSystems.IDragHandler>(go, h => h.OnDrag(data), "OnDrag", data);
            });
            Land(() =>
            {
                Send<UnityEngine.EventSystems.IEndDragHandler>(go, h => h.OnEndDrag(data), "OnEndDrag", data);
                Send<UnityEngine.EventSystems.IPointerUpHandler>(go, h => h.OnPointerUp(data));
            });
        }

        /// <summary>The object a pointer command reaches, and its points: "x y" pairs (a last lone number is a count).</summary>
        GameObject Pointed(string target, string text, int most, out Vector2[] points)
        {
            points = new[] { Vector2.zero };
            object reached = Reach(target, out string why);
            if (reached == null) { output(why); return null; }
            GameObject go = reached as GameObject ?? (reached as Component)?.gameObject;
            if (go == null || !go.activeInHierarchy) { output(target + " is no active object: the pointer finds nothing there"); return null; }
            string[] words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var numbers = new List<float>();
            foreach (string word in words)
            {
                if (!float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out float n)) { output("'" + word + "' is no number"); return null; }
                numbers.Add(n);
            }
            if (numbers.Count > most || most == 3 && numbers.Count == 1 || most == 5 && numbers.Count < 4)
            {
                output(most == 3 ? "tap takes Type.path, an optional point x y and frames held" : "drag takes Type.path x1 y1 x2 y2 and optional frames held");
                return null;
            }
            var list = new List<Vector2>();
            for (int i = 0; i + 1 < numbers.Count; i += 2) list.Add(new Vector2(numbers[i], numbers[i + 1]));
            if (numbers.Count % 2 == 1) list.Add(new Vector2(numbers[numbers.Count - 1], 0));
            if (list.Count == 0) list.Add(Vector2.zero);
            points = list.ToArray();
            return go;
        }

        /// <summary>The event to the nearest object, the one given or a parent of it, with a handler of it; with none, where
        /// a prefab's EventTrigger hands the event on (missing art), to the nearest behaviour's public handler of the name
        /// given, taking the event's data (a timeline's handle: BidirectionalSlider.OnDrag).</summary>
        static void Send<T>(GameObject go, Action<T> handle, string triggered = null, UnityEngine.EventSystems.BaseEventData data = null) where T : class
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                T[] handlers = t.gameObject.GetComponents<Component>().OfType<T>().ToArray();
                if (handlers.Length == 0) continue;
                foreach (T handler in handlers) if (!(handler is Behaviour b) || b.isActiveAndEnabled) handle(handler);
                return;
            }
            if (triggered == null) return;
            for (Transform t = go.transform; t != null; t = t.parent)
                foreach (MonoBehaviour behaviour in t.gameObject.GetComponents<MonoBehaviour>().Where(b => b.isActiveAndEnabled))
                {
                    MethodInfo handler = behaviour.GetType().GetMethod(triggered, BindingFlags.Instance | BindingFlags.Public, null, new[] { typeof(UnityEngine.EventSystems.BaseEventData) }, null);
                    if (handler != null) { handler.Invoke(behaviour, new object[] { data }); return; }
                }
        }

        /// <summary>What the platform does with a link the player opened (a web page's or another app's): it hands the URL to
        /// the scene's deep link receiver, DeepLinkListener.OnDeepLink (a native plugin's UnitySendMessage).</summary>
        void OpenLink(string rest)
        {
            string url = rest.Trim();
            if (url.Length == 0) { output("link needs a URL, e.g. privaren://song"); return; }
            DeepLinkListener listener = Object.FindObjectOfType<DeepLinkListener>();
            if (listener == null) { output("link: no active DeepLinkListener in the scene"); return; }
            Land(() => listener.OnDeepLink(url));
        }

        /// <summary>What the platform does when the player opens a push notification: the push SDK keeps its payload as the
        /// launch notification and the app comes back from the background (Pushwoosh.NotificationOpened).</summary>
        void OpenPush(string rest)
        {
            string payload = rest.Trim();
            if (payload.Length == 0) { output("push needs the notification's payload (JSON)"); return; }
            Land(() => Pushwoosh.Instance.NotificationOpened(payload));
        }

        /// <summary>The pages MenuManager has open, top first; for each active one, what its serialized fields show.</summary>
        void ShowScreen()
        {
            MenuManager manager = Object.FindObjectOfType<MenuManager>();
            if (manager == null) { output("screen: no active MenuManager"); return; }
            List<string> open = manager.GetOpenMenuNames().Reverse().ToList();
            List<MenuPage> active = Object.FindObjectsOfType<MenuPage>().ToList();
            var lines = new List<string>();
            foreach (MenuPage page in active.Where(p => !open.Contains(p.gameObject.name)))
                Page(lines, page.gameObject.name, page, " (active, not in MenuManager's stack)");
            foreach (string name in open)
                Page(lines, name, active.FirstOrDefault(p => p.gameObject.name == name), "");
            // The screens the game shows outside MenuManager's pages while their canvas is on: the song editor's.
            foreach (Type type in componentTypes.Where(t => OtherScreens.Contains(t.Name)))
                foreach (Component other in Object.FindObjectsOfType(type).Cast<Component>().Where(c => c.GetComponents<Canvas>().Any(canvas => canvas.enabled)))
                {
                    Page(lines, other.gameObject.name, other, " (no MenuManager page)");
                    // The pop-ups open on it, with what their fields show.
                    foreach (MonoBehaviour popup in other.GetComponentsInChildren<MonoBehaviour>().Where(b => b.GetType().Name.EndsWith("Popup")))
                    {
                        var popupLines = new List<string>();
                        Fields(popupLines, popup, "      ", new HashSet<Text>());
                        lines.Add("    " + popup.GetType().Name + ":" + (popupLines.Count == 0 ? " open" : ""));
                        lines.AddRange(popupLines);
                    }
                }
            // The scene objects that the scene's root behaviours hold (StartChain.HeldParts) while they are on: the gameplay
            // status notifier's pop-up, with what it shows.
            foreach (Type type in componentTypes.Where(t => StartChain.HeldParts.ContainsValue(t.Name)))
                foreach (Component held in Object.FindObjectsOfType(type).Cast<Component>())
                    Page(lines, type.Name, held, " (scene object)");
            // The gameplay's menus, shown over the pages while a song plays (PrivarenMenuManager's, by id): each one open, and
            // the labels (NGUI) of what it holds, e.g. the score and the multiplier.
            PrivarenMenuManager menus = Object.FindObjectOfType<PrivarenMenuManager>();
            if (menus != null)
                foreach (KeyValuePair<string, PrivarenMenu> menu in menus.GetInstantiatedMenus().Where(m => m.Value != null && m.Value.gameObject.activeInHierarchy))
                {
                    lines.Add("  menu " + menu.Key + " (PrivarenMenuManager)");
                    foreach (UILabel label in menu.Value.GetComponentsInChildren<UILabel>().Where(l => l.text.Length > 0))
                        lines.Add("    " + label.gameObject.name + ": label \"" + label.text + "\"");
                }
            output("screen at frame " + Time.frameCount + ", the pages open, top first:" + (lines.Count == 0 ? " none" : ""));
            foreach (string line in lines) output(line);
        }

        /// <summary>The screens the game shows outside MenuManager's pages: the song editor's two canvases (its bars and
        /// popups, and the tab), switched on while the editor is open (EditorUICanvas.ShowEditor).</summary>
        static readonly string[] OtherScreens = { "EditorUICanvas", "TabEditorCanvas" };

        void Page(List<string> lines, string name, Component page, string note)
        {
            if (page == null) { lines.Add("  " + name + note + " (inactive)"); return; }
            lines.Add("  " + name + note);
            var shown = new HashSet<Text>();
            Fields(lines, page, "    ", shown);
            // The parts the page's prefab holds (StartChain.PageParts), with what their fields show.
            string[] parts;
            if (StartChain.PageParts.TryGetValue(page.GetType().Name, out parts))
                foreach (MonoBehaviour part in page.GetComponentsInChildren<MonoBehaviour>().Where(b => parts.Any(p => p == b.GetType().Name || p.EndsWith(":" + b.GetType().Name))))
                {
                    var partLines = new List<string>();
                    Fields(partLines, part, "      ", shown);
                    if (partLines.Count == 0) continue;
                    lines.Add("    " + part.GetType().Name + ":");
                    lines.AddRange(partLines);
                }
            // The videos the page shows: the clip, where it is and whether it plays.
            foreach (UnityEngine.Video.VideoPlayer video in page.GetComponentsInChildren<UnityEngine.Video.VideoPlayer>().Where(v => v.url != null))
                lines.Add("    video \"" + video.url + "\" at " + video.time.ToString("0.0", CultureInfo.InvariantCulture) + " s" +
                          (video.isPlaying ? ", playing" : video.isPrepared ? ", paused" : ", preparing"));
            // Other texts the page shows now (messages the page puts up, e.g. a form's error hint).
            foreach (Text text in page.GetComponentsInChildren<Text>())
                if (!shown.Contains(text) && !string.IsNullOrEmpty(text.text)) lines.Add("    shows: \"" + text.text + "\"");
        }

        static void Fields(List<string> lines, Component component, string indent, HashSet<Text> shown)
        {
            for (Type type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(Members).Where(Serialized))
                {
                    object value = field.GetValue(component);
                    if (value is IList list && !(value is string))
                        for (int i = 0; i < list.Count; i++) Show(lines, indent + field.Name + "[" + i + "]", list[i], shown);
                    else
                        Show(lines, indent + field.Name, value, shown);
                }
            }
        }

        static void Show(List<string> lines, string name, object value, HashSet<Text> shown)
        {
            Object unityObject = value as Object;
            if (value == null || unityObject == null) return;
            if (value is GameObject go) { lines.Add(name + ": " + (go.activeInHierarchy ? "active" : "not active")); return; }
            Component component = value as Component;
            if (component == null) return;
            string kind = component is Button || component is Text || component is InputField || component is UnityEngine.UI.Toggle || component is Slider
                ? "" : " (" + component.GetType().Name + ")";
            Component control = (Component)(component as Button) ?? ComponentOf<InputField>(component) ?? ComponentOf<UnityEngine.UI.Toggle>(component)
                                ?? (Component)ComponentOf<Slider>(component) ?? ComponentOf<Text>(component);
            // The game's own on/off controls (a Switch): their Value.
            PropertyInfo onOff = control == null ? component.GetType().GetProperty("Value", BindingFlags.Instance | BindingFlags.Public) : null;
            if (onOff != null && onOff.PropertyType == typeof(bool))
                lines.Add(name + kind + ": " + ((bool)onOff.GetValue(component, null) ? "on" : "off") + (component.gameObject.activeInHierarchy ? "" : " (not active)"));
            // The game's own button kinds (a menu's context button, whose prefab holds the Button): whether it is shown.
            else if (control == null && component.GetType().Name.EndsWith("Button") && component.GetType().Assembly != typeof(Button).Assembly)
                lines.Add(name + kind + ": " + (component.gameObject.activeInHierarchy ? "active" : "not active"));
            // The game's range slider: its two values.
            else if (component is MinMaxSlider range)
                lines.Add(name + kind + ": range " + range.LowerValue.ToString(CultureInfo.InvariantCulture) + " to " + range.UpperValue.ToString(CultureInfo.InvariantCulture));
            if (control == null) return;
            string state = control.gameObject.activeInHierarchy ? "" : " (not active)";
            if (control is Button button) lines.Add(name + kind + ": button" + (button.IsActive() && button.IsInteractable() ? " active" : " not active"));
            else if (control is InputField field) { if (field.textComponent != null) shown.Add(field.textComponent); lines.Add(name + kind + ": field \"" + field.text + "\"" + (field.isFocused ? " (focused)" : "") + state); }
            else if (control is UnityEngine.UI.Toggle toggle) lines.Add(name + kind + ": toggle " + (toggle.isOn ? "on" : "off") + state);
            else if (control is Slider slider) lines.Add(name + kind + ": slider " + slider.value.ToString(CultureInfo.InvariantCulture) + state);
            else if (control is Text text) { shown.Add(text); lines.Add(name + kind + ": text \"" + text.text + "\"" + state); }
        }

        /// <summary>The input lands (a handler's exception is logged, as the engine does), then the frame runs.</summary>
        void Land(Action action)
        {
            try { action(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (Exception e) { Debug.LogException(e); }
            Frame(EngineLoop.Step);
        }

        T Control<T>(string target) where T : Component
        {
            object reached = Reach(target, out string why);
            if (reached == null) { output(why); return null; }
            T control = reached as T ?? ComponentOf<T>(reached);
            if (control == null) { output(target + " is a " + reached.GetType().Name + ": no " + typeof(T).Name); return null; }
            if (!(control is Selectable selectable) || selectable.IsActive() && selectable.IsInteractable()) return control;
            output(target + " is not active or not interactable: nothing happens");
            return null;
        }

        // What the object holds (GetComponents: on a placeholder, GetComponent would give a blank one its prefab held).
        static T ComponentOf<T>(object reached) where T : Component
        {
            if (reached is GameObject go) return go.GetComponents<T>().FirstOrDefault();
            return reached is Component c ? c.GetComponents<T>().FirstOrDefault() : null;
        }

        /// <summary>What "Type.field.field…" names: the active instance of the component Type, then each serialized field (or property) in turn.
        /// "Type[label]" is the one that shows the label (a Text or an NGUI UILabel on it or below it reads so, a line break read as a space), as the user picks a button by what it says.</summary>
        object Reach(string target, out string why)
        {
            string[] parts = target.Split('.');
            for (int n = parts.Length; n > 0; n--)
            {
                string typeName = string.Join(".", parts, 0, n);
                string label = null;
                int open = typeName.IndexOf('[');
                if (open > 0 && typeName.EndsWith("]"))
                {
                    label = typeName.Substring(open + 1, typeName.Length - open - 2);
                    typeName = typeName.Substring(0, open);
                }
                List<Type> types = componentTypes.Where(t => t.FullName == typeName || t.Name == typeName).ToList();
                if (types.Count == 0) continue;
                // The newest active instance: the page or object the user sees last opened.
                object reached = types.SelectMany(t => Object.FindObjectsOfType(t))
                    .LastOrDefault(o => label == null || ((Component)o).GetComponentsInChildren<Text>().Any(text => text.text == label || text.text.Replace('\n', ' ') == label)
                        || ((Component)o).GetComponentsInChildren<UILabel>().Any(text => text.text == label));
                if (reached == null) { why = "no active " + typeName + (label == null ? "" : " showing \"" + label + "\""); return null; }
                return Follow(reached, parts.Skip(n), out why);
            }
            why = "no component type named '" + parts[0] + "'";
            return null;
        }

        /// <summary>The serialized field, the public property, or (on a GameObject or component) the component of that type on the same object;
        /// "field[i]" the i-th of a list field, as the screen names it.</summary>
        static object Member(object owner, string name, out string why)
        {
            int open = name.IndexOf('[');
            if (open > 0 && name.EndsWith("]") && int.TryParse(name.Substring(open + 1, name.Length - open - 2), out int index))
            {
                IList items = Member(owner, name.Substring(0, open), out why) as IList;
                if (items != null && index >= 0 && index < items.Count && !(items[index] is Object e && e == null)) return items[index];
                why = why ?? owner.GetType().Name + "." + name + " is empty";
                return null;
            }
            why = null;
            object value = null;
            bool found = false;
            for (Type type = owner.GetType(); type != null && !found; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, Members);
                if (field != null && Serialized(field)) { value = field.GetValue(owner); found = true; }
            }
            PropertyInfo property = found ? null : owner.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
            if (property != null && property.GetIndexParameters().Length == 0) { value = property.GetValue(owner, null); found = true; }
            if (!found && (owner is GameObject || owner is Component))
            {
                GameObject go = owner as GameObject ?? ((Component)owner).gameObject;
                value = go.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == name);
                found = value != null;
            }
            if (!found) why = owner.GetType().Name + " has no field '" + name + "'";
            else if (value == null || (value is Object o && o == null)) { why = owner.GetType().Name + "." + name + " is empty"; value = null; }
            return value;
        }

        static bool Serialized(FieldInfo field)
        {
            return field.IsPublic || field.IsDefined(typeof(SerializeField), true);
        }

        static bool Arguments(ParameterInfo[] parameters, string argument, object owner, out object[] args)
        {
            args = null;
            int required = parameters.Count(p => !p.IsOptional);
            int given = argument.Length == 0 ? 0 : 1;
            if (given < required || given > parameters.Length) return false;
            args = parameters.Select(p => p.IsOptional ? p.DefaultValue : null).ToArray();
            if (given == 0) return true;
            object value = Convert(parameters[0].ParameterType, argument) ?? ControlWithValue(owner, parameters[0].ParameterType, argument)
                ?? ControlAt(owner, parameters[0].ParameterType, argument);
            if (value == null) return false;
            args[0] = value;
            return true;
        }

        static object Convert(Type type, string text)
        {
            if (type == typeof(string)) return text;
            if (type.IsEnum)
            {
                try { return Enum.Parse(type, text.Trim(), true); }
                catch (ArgumentException) { return null; }
            }
            if (type == typeof(bool) && bool.TryParse(text.Trim(), out bool b)) return b;
            if (type == typeof(int) && int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) return i;
            if (type == typeof(float) && float.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) return f;
            return null;
        }

        /// <summary>
        /// A handler that takes one of the page's controls carrying a value (a prefab's toggle hands itself to the
        /// handler it is wired to): the control of that type under the page whose value field is the argument, tapped
        /// (Tap) as the user's tap does before the handler runs. Where the prefab's control is missing art, the one the
        /// prefab held: a child of the page holding it, with that value.
        /// </summary>
        static object ControlWithValue(object owner, Type type, string text)
        {
            Component page = owner as Component;
            // An object handed by its name (a prefab's button hands its own object to a handler that reads the name: the
            // rate page's smileys, "Star1"…"Star5"): the page's object of that name, made as the prefab held it when missing.
            if (page != null && type == typeof(GameObject))
            {
                Transform named = page.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == text);
                if (named != null) return named.gameObject;
                var made = new GameObject(text);
                made.transform.SetParent(page.transform, false);
                return made;
            }
            if (page == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract) return null;
            FieldInfo valueField = type.GetField("value", BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
            // A card without a value (its tap hands it to the handler the page's code wires it to): the one showing the argument.
            if (valueField == null)
                return page.GetComponentsInChildren(type, false).FirstOrDefault(c => c.GetComponentsInChildren<Text>().Any(t => t.text == text || t.text.Replace('\n', ' ') == text));
            object value = Convert(valueField.FieldType, text);
            if (value == null) return null;
            Component control = page.GetComponentsInChildren(type, true).FirstOrDefault(c => Equals(valueField.GetValue(c), value));
            if (control == null)
            {
                var holder = new GameObject(type.Name + " " + value);
                holder.transform.SetParent(page.transform, false);
                control = EngineLoop.AddSceneComponent(holder, type);
                valueField.SetValue(control, value);
            }
            return control;
        }

        /// <summary>A control the handler's component holds, named by its path from there as the screen names it
        /// (`ratingButtons[2]`: the song filter's third star, which its button hands to the handler it is wired to).</summary>
        static object ControlAt(object owner, Type type, string path)
        {
            object reached = Follow(owner, path.Trim().Split('.'), out string _);
            return type.IsInstanceOfType(reached) ? reached : null;
        }

        /// <summary>The object a chain of members (fields, properties, components: Member) reaches from the one given; null,
        /// with why, where a link is missing.</summary>
        static object Follow(object reached, IEnumerable<string> names, out string why)
        {
            why = null;
            foreach (string name in names)
            {
                reached = Member(reached, name, out why);
                if (reached == null) return null;
            }
            return reached;
        }

        /// <summary>The user's tap on a control handed to a handler (pointer down, then up), before the handler runs.</summary>
        static void Tap(object[] args)
        {
            foreach (object control in args)
            {
                (control as UnityEngine.EventSystems.IPointerDownHandler)?.OnPointerDown(null);
                (control as UnityEngine.EventSystems.IPointerUpHandler)?.OnPointerUp(null);
            }
        }

        static string Signature(MethodInfo method)
        {
            ParameterInfo[] parameters = method.GetParameters();
            return parameters.Length == 0 ? "no argument" : "(" + string.Join(", ", parameters.Select(p => p.ParameterType.Name).ToArray()) + ")";
        }

        static string Path(object owner, string name)
        {
            return owner.GetType().Name + "." + name;
        }

        /// <summary>The first word of text (spaces inside a [label] belong to it), and the rest after one space.</summary>
        static string Word(string text, out string rest)
        {
            int close = text.IndexOf(']');
            int space = text.IndexOf(' ', text.IndexOf('[') >= 0 && close > 0 && text.IndexOf('[') < text.IndexOf(' ') ? close : 0);
            rest = space < 0 ? "" : text.Substring(space + 1);
            return space < 0 ? text : text.Substring(0, space);
        }
    }
}
