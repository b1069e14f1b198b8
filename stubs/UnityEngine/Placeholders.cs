// Part of the Unity engine stand-in: blank placeholders for the art and prefabs that are not here (engine scenes
// and prefabs are not written). A placeholder stands for a scene or prefab object whose art is missing, so what the
// game's code asks of it is answered as the prefab would answer, with blanks of the declared types:
// - a null prefab instantiated or a missing resource loaded becomes a blank GameObject holding the component asked for;
// - the serialized engine-object fields of what a scene or prefab would have supplied (the scene's root behaviours
//   and the placeholders themselves) get blank objects of their declared types, Depth levels deep; a placeholder
//   instantiated comes in as a prefab instance, its components' empty fields filled Depth levels below it again;
// - an array or list of engine objects (or an array of values, e.g. colours) stays empty, unless the class's own code
//   reads it at a fixed index (`buttons[1]`): the prefab held at least that many, so it gets as many blanks (one
//   where the code reads it modulo its own length, `textures[n % textures.Length]`; one for each value of an enum
//   where the code indexes it by a value of that enum, `icons[(int)link.Icon]`), or the start names its items
//   (EngineLoop.PrefabItems): a blank for each, showing its label (its own Text field's, else a Text below it);
// - GetComponent (or GetComponentInChildren, nothing below holding one: then on a blank child, so that what it does to
//   its own object stays there) of a component that a placeholder object lacks gives one its prefab held: a blank of that type,
//   filled and alive as AddComponent makes it (started at once if the object has started), and so are the
//   components it requires (`[RequireComponent]`), which the prefab held with it. Not when the asking
//   method tests the answer for null (`?? AddComponent`, `if (x == null)`, `x?.`): the prefab may lack it; nor to the
//   engine's and the libraries' own lookups: those see only what is there;
// - GetChild of an index past a placeholder's children gives the children its prefab held: blank ones up to it;
//   Find of a child name that a placeholder lacks gives the child of that name its prefab held, blank (not when the
//   asking method tests what Find answers for null);
// - a field's blank object whose parent the class's own code reaches (`field.transform.parent`) sits under a blank
//   holder of its own, as the prefab's rows hold their controls, not under the component's object itself; the
//   class's other fields of that type sit in the same holder when it is the only one of its type the code reaches
//   the parent of (a menu's buttons, all in the one list the code takes from there); a field named
//   after a panel that shows and hides itself (`NoResultsSearchTerm` after the fader `NoResultsSearch`) sits inside it;
// - a placeholder scroll view holds its content, viewport and scrollbars (an object made for the scroll view has the
//   size the engine gives a new scroll view, 200 x 200, its viewport stretched over it: wider than a row or bar of the
//   list it shows, as the prefab's are), a placeholder slider its fill and handle,
//   a placeholder button its label (a Text child) and the graphic it tints (its object's own, else an Image, as the
//   editor wires a button it adds), a placeholder input field the text that shows what it holds (a Text child),
//   a placeholder renderer its (shared)
//   material, a placeholder animation player its clip, a placeholder raw image its texture, blank;
// - a field named as a prefab, template or prototype is one of the object's parts when the class's own code adds it
//   to one of its lists (`staves.Add(staffPrototype)`: a live child that is also cloned);
// - a part's reference to another part of its own kind, which its code tests for null (a timeline's linked timeline),
//   stays empty: the prefab's parts of a kind are siblings that blanks can't tell apart, and the code does without;
// - a part's reference to the game's object that holds it (a field typed as one of the components being filled
//   above it: a staff's reference to its sheet music; a page prefab's part's to its page) is that object, not a new
//   blank (which would hold a part again); its reference to another version of that object (a sibling class closed
//   over the same generic base: the clipping menu where the input menu holds the part) stays empty;
// - a part's reference to a component of the game's that an object being filled above it holds in its one field of
//   that type (the break-out paddle's to the voice magnet that its page holds and drives) is that component, filled
//   already, not a second blank (not for prefabs or templates: the prefab's own instances are other objects);
// - a blank component that switches its own object off once hidden (its Update: `gameObject.SetActive(false)`, a
//   fader), held in a field whose being on the class's code reads (`field.gameObject.activeSelf`, a list's loading
//   indicator), was saved hidden: its object starts off (no Awake until it is shown);
// - a blank component with an Update of its own, held in a field whose object the class's code switches both off and
//   on (`field.gameObject.SetActive(false)` … `SetActive(true)`: a part it shows once it has set it up, the player's
//   own row of a leaderboard), was saved hidden too;
// - a field of an abstract engine component type (Graphic, Selectable) gets a blank of its nearest concrete kind
//   (Graphic -> Image), as the prefab held one of them; so does GetComponent of such a type (a LayoutGroup);
// - one control the prefab wires to two fields: a held component's reference to a control (a validator's InputField
//   `field`) is the control that another field of the same component requires on its object (`[RequireComponent]`,
//   an edit box's InputField), when the two fields are named for the same thing (`EmailValidation`, `EmailInput`)
//   or each is the only one of its kind there;
// - a prefab held in a field (named prefab/template/proto) is filled Depth levels below itself, as its instances are
//   (a pool reverts its instances to the prefab's colours and sizes), unless a prefab of its type is being filled;
// - a field of the game's own abstract component type (no blank can be made of it) is the one component of that type
//   that the same prefab holds (a filter panel's list view is its page's list); where the whole prefab holds none (a
//   home mission row's level display), a blank of its nearest concrete kind, as for the engine's abstract types.
// Objects the game's code makes itself (new GameObject, AddComponent, Instantiate of its own objects) get none of this.
// Placeholder objects carry a RectTransform (a Transform that is also a UI rectangle), since the scenes and prefabs
// of this game are mostly UI.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace UnityEngine
{
    internal static class Placeholders
    {
        internal const int Depth = 3;

        internal static Object ForMissingPrefab(Type type, Transform parent)
        {
            if (type == null || type == typeof(Object) || type == typeof(GameObject))
            {
                GameObject go = new GameObject("Placeholder", false, true);
                go.placeholder = true;
                if (!ReferenceEquals(parent, null)) go.transform.SetParent(parent, false);
                return go;
            }
            if (type == typeof(Transform) || type == typeof(RectTransform))
            {
                GameObject go = new GameObject("Placeholder", false, true);
                go.placeholder = true;
                if (!ReferenceEquals(parent, null)) go.transform.SetParent(parent, false);
                return go.transform;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract)
                {
                    Debug.LogWarning("Instantiate: the prefab of abstract type " + type.Name + " is missing");
                    return null;
                }
                return NewObjectWith(type, type.Name, parent, false, Depth);
            }
            return Blank(type, "Placeholder", null, Depth);
        }

        static bool LooksLikePrefab(string fieldName)
        {
            string n = fieldName.ToLowerInvariant();
            return n.Contains("prefab") || n.Contains("template") || n.Contains("proto");
        }

        /// <summary>A GameObject holding a component of the type, its fields filled before Awake runs.</summary>
        internal static Component NewObjectWith(Type type, string name, Transform parent, bool asAsset, int depth)
        {
            GameObject go = new GameObject(name, true, true);
            go.placeholder = true;
            if (!ReferenceEquals(parent, null)) go.transform.SetParent(parent, false);
            Component c = AddHeld(go, type, asAsset, depth);
            if (!asAsset)
            {
                go.notInScene = false;
                EngineLoop.ActivateTree(go);
            }
            return c;
        }

        static Component AddHeld(GameObject go, Type type, bool asAsset, int depth)
        {
            int had = go.components.Count;
            // A component it requires of an abstract engine type (a Graphic) was one of its concrete kinds (an Image).
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type kind in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (kind != null && kind.IsAbstract && ConcreteKind(kind) != null && ReferenceEquals(go.ComponentAsIs(kind), null))
                        go.AddComponentDeferred(ConcreteKind(kind));
            Component c = go.AddComponentDeferred(type);
            if (!ReferenceEquals(c, null)) c.placeholder = true;
            // The components it requires came with it in the prefab: held and filled the same way.
            List<Component> required = go.components.GetRange(had, go.components.Count - had);
            required.Remove(c);
            foreach (Component r in required)
            {
                r.placeholder = true;
                if (depth > 0) FillObject(r, go.transform, depth);
            }
            // What a scene gives every scroll view (its own or one its component requires): the content it scrolls and
            // the viewport it shows it through, stretched over a scroll view of the engine's own size (200 x 200) when
            // the object is made for it.
            foreach (UI.ScrollRect scroll in go.GetComponents<UI.ScrollRect>())
            {
                if (ReferenceEquals(scroll.content, null)) scroll.content = (RectTransform)NewGameObject("Content", go.transform, asAsset).transform;
                if (ReferenceEquals(scroll.viewport, null)) scroll.viewport = (RectTransform)NewGameObject("Viewport", go.transform, asAsset).transform;
                if (had == 1 && scroll.viewport.gameObject.placeholder && scroll.viewport.parent == go.transform && go.transform is RectTransform view)
                {
                    view.sizeDelta = new Vector2(200f, 200f);
                    scroll.viewport.anchorMin = Vector2.zero;
                    scroll.viewport.anchorMax = Vector2.one;
                    scroll.viewport.sizeDelta = Vector2.zero;
                }
                if (ReferenceEquals(scroll.verticalScrollbar, null)) scroll.verticalScrollbar = NewGameObject("Scrollbar Vertical", go.transform, asAsset).AddComponent<UI.Scrollbar>();
                if (ReferenceEquals(scroll.horizontalScrollbar, null)) scroll.horizontalScrollbar = NewGameObject("Scrollbar Horizontal", go.transform, asAsset).AddComponent<UI.Scrollbar>();
            }
            // ... every slider the fill and the handle it moves ...
            foreach (UI.Slider slider in go.GetComponents<UI.Slider>())
            {
                if (ReferenceEquals(slider.fillRect, null)) slider.fillRect = (RectTransform)NewGameObject("Fill", go.transform, asAsset).transform;
                if (ReferenceEquals(slider.handleRect, null)) slider.handleRect = (RectTransform)NewGameObject("Handle", go.transform, asAsset).transform;
            }
            // ... every button its label (a Text child, as the engine's button has; the code writes what it says) ...
            foreach (UI.Button button in go.GetComponents<UI.Button>())
            {
                if (go.GetComponentsInChildren<UI.Text>(true).Length == 0) NewGameObject("Text", go.transform, asAsset).AddComponent<UI.Text>();
                // ... and the graphic it tints: its object's own (an Image), as the editor wires a button it adds.
                if (ReferenceEquals(button.targetGraphic, null)) button.targetGraphic = go.ComponentAsIs<UI.Graphic>();
                if (ReferenceEquals(button.targetGraphic, null))
                {
                    button.targetGraphic = (UI.Graphic)go.AddComponentDeferred(typeof(UI.Image));
                    button.targetGraphic.placeholder = true;
                }
            }
            // ... every input field the text that shows what it holds (a Text child, as the engine's input field has) ...
            foreach (UI.InputField field in go.GetComponents<UI.InputField>())
                if (ReferenceEquals(field.textComponent, null)) field.textComponent = NewGameObject("Text", go.transform, asAsset).AddComponent<UI.Text>();
            // ... every animation player the clip it plays (blank, missing art) ...
            foreach (Animation animation in go.GetComponents<Animation>())
                if (ReferenceEquals(animation.clip, null)) animation.clip = new AnimationClip { name = "Placeholder" };
            // ... and every renderer: the material it draws with (a blank one, missing art).
            foreach (Renderer renderer in go.GetComponents<Renderer>())
                if (ReferenceEquals(renderer.sharedMaterial, null)) renderer.sharedMaterial = new Material((Shader)null);
            // ... and every raw image: the texture it shows (a blank one, missing art).
            foreach (UI.RawImage raw in go.GetComponents<UI.RawImage>())
                if (ReferenceEquals(raw.texture, null)) raw.texture = (Texture)BlankAsset(typeof(Texture2D), "Texture");
            if (!ReferenceEquals(c, null) && depth > 0) FillObject(c, go.transform, depth);
            if (!ReferenceEquals(c, null) && depth > 0) WireSharedControls(c);
            if (!ReferenceEquals(c, null) && depth > 0) WireAbstractReferences(go);
            return c;
        }

        /// <summary>One component the prefab wires to two fields: a field of the game's own abstract component type,
        /// which can have no blank, is the component of that type that the same prefab holds, when it holds just one;
        /// when the whole prefab (an object without a parent) holds none, a blank of its nearest concrete kind.</summary>
        static void WireAbstractReferences(GameObject root)
        {
            Component[] held = root.GetComponentsInChildren(typeof(Component), true);
            foreach (Component c in held)
            {
                if (!c.placeholder || Cloner.IsEngineType(c.GetType())) continue;
                foreach (FieldInfo f in Cloner.SerializedFields(c.GetType()))
                {
                    if (!f.FieldType.IsAbstract || !typeof(Component).IsAssignableFrom(f.FieldType) || Cloner.IsEngineType(f.FieldType)
                        || !ReferenceEquals(f.GetValue(c), null)) continue;
                    Component only = null;
                    int count = 0;
                    foreach (Component other in held)
                        if (other != c && f.FieldType.IsInstanceOfType(other)) { only = other; count++; }
                    if (count == 1) f.SetValue(c, only);
                    Type kind = count == 0 && ReferenceEquals(root.transform.parent, null) ? NearestKind(f.FieldType) : null;
                    if (kind != null) f.SetValue(c, Blank(kind, f.Name, c.transform, Depth - 1));
                }
            }
        }

        /// <summary>A control the prefab wires to two of the component's fields: a held component's reference to a
        /// control is the one that the field named for the same thing (or the only such field) requires on its object.</summary>
        static void WireSharedControls(Component target)
        {
            if (Cloner.IsEngineType(target.GetType())) return;
            var fields = new List<FieldInfo>();
            foreach (FieldInfo f in Cloner.SerializedFields(target.GetType()))
                if (typeof(Component).IsAssignableFrom(f.FieldType)) fields.Add(f);
            foreach (FieldInfo f in fields)
            {
                Component holder = f.GetValue(target) as Component;
                if (ReferenceEquals(holder, null) || !holder.placeholder || Cloner.IsEngineType(holder.GetType())) continue;
                foreach (FieldInfo reference in Cloner.SerializedFields(holder.GetType()))
                {
                    Component blank = reference.GetValue(holder) as Component;
                    if (ReferenceEquals(blank, null) || !blank.placeholder || blank is Transform) continue;
                    FieldInfo named = null, only = null;
                    int owners = 0, holders = 0;
                    foreach (FieldInfo g in fields)
                    {
                        if (g != f && Requires(g.FieldType, reference.FieldType))
                        {
                            owners++;
                            only = g;
                            if (FirstWord(g.Name) == FirstWord(f.Name)) named = g;
                        }
                        Component other = g.GetValue(target) as Component;
                        if (!ReferenceEquals(other, null) && Array.IndexOf(Cloner.SerializedFields(other.GetType()), reference) >= 0) holders++;
                    }
                    FieldInfo match = named ?? (owners == 1 && holders == 1 ? only : null);
                    Component box = match == null ? null : match.GetValue(target) as Component;
                    if (ReferenceEquals(box, null)) continue;
                    Component control = box.gameObject.ComponentAsIs(reference.FieldType) ?? AddHeld(box.gameObject, reference.FieldType, box.gameObject.notInScene, 0);
                    if (!ReferenceEquals(control, null)) reference.SetValue(holder, control);
                }
            }
        }

        static bool Requires(Type type, Type control)
        {
            foreach (object a in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                RequireComponent rc = (RequireComponent)a;
                foreach (Type required in new Type[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (required != null && control.IsAssignableFrom(required)) return true;
            }
            return false;
        }

        // The first word of a field's name (`EmailValidation`: "email").
        static string FirstWord(string name)
        {
            int end = 1;
            while (end < name.Length && !char.IsUpper(name[end]) && name[end] != '_') end++;
            return name.Substring(0, end).ToLowerInvariant();
        }

        /// <summary>A component the game's code asks of a placeholder object that lacks it: one its prefab held,
        /// blank, its fields filled, alive as AddComponent makes it (of an abstract engine type, a LayoutGroup, one of
        /// its concrete kinds, as for a field). Null where the type can't have a blank.</summary>
        internal static Component HeldComponent(GameObject go, Type type)
        {
            Type kind = type.IsAbstract && typeof(Component).IsAssignableFrom(type) ? ConcreteKind(type) : type;
            if (kind == null || !typeof(Component).IsAssignableFrom(kind) || kind.IsAbstract || kind.IsInterface || typeof(Transform).IsAssignableFrom(kind)
                || kind == typeof(Component) || kind == typeof(Behaviour) || kind == typeof(MonoBehaviour) || go.isDestroyed)
                return null;
            if (!AskedAsHeld(type)) return null;
            bool started = false;
            foreach (Component other in go.components)
                if (other is MonoBehaviour && ((MonoBehaviour)other).startCalled) started = true;
            Component c = AddHeld(go, kind, go.notInScene, Depth);
            EngineLoop.ActivateTree(go);
            // On an object that has started, the component held since has had its Start too.
            if (started && c is MonoBehaviour) EngineLoop.StartNow((MonoBehaviour)c);
            return c;
        }

        /// <summary>A component the game's code asks of a placeholder's children that none holds: one a child of its prefab
        /// held (on a blank child, so that what the component does to its own object stays there).</summary>
        internal static Component HeldComponentInChild(GameObject go, Type type)
        {
            if (!AskedAsHeld(type)) return null;
            GameObject child = NewGameObject(type.Name, go.transform, go.notInScene);
            Component c = HeldComponent(child, type);
            if (ReferenceEquals(c, null)) Object.DestroyImmediate(child);
            return c;
        }

        /// <summary>The children a placeholder's prefab held, blank, up to the count the game's code indexes.</summary>
        internal static void HeldChildren(Transform parent, int count)
        {
            while (parent.childCount < count) NewGameObject("Child " + parent.childCount, parent, false);
        }

        /// <summary>The child of that name a placeholder's prefab held, which the game's code finds by name
        /// (`transform.Find("StringLineRoot")`): a blank one. Null when the asking method tests what Find answers for null
        /// (the prefab may lack it).</summary>
        internal static Transform HeldChild(Transform parent, string name)
        {
            foreach (System.Diagnostics.StackFrame frame in new System.Diagnostics.StackTrace(false).GetFrames())
            {
                MethodBase m = frame.GetMethod();
                if (m == null) break;
                Type t = m.DeclaringType;
                if (t == typeof(Placeholders) || t == typeof(Transform)) continue;
                if (t != null && Cloner.IsEngineType(t)) return null;
                List<Op> ops = Decode(m);
                for (int i = 0; i < ops.Count; i++)
                    if (Callee(m, ops[i]) is MethodBase find && find.Name == "Find" && find.DeclaringType == typeof(Transform) && ResultTested(m, ops, i + 1))
                        return null;
                break;
            }
            return NewGameObject(name, parent, false).transform;
        }

        /// <summary>A placeholder instantiated comes into the scene as its prefab's instance: the empty fields of
        /// its placeholder components are filled Depth levels below it.</summary>
        internal static void FillInstance(List<GameObject> built)
        {
            // The instance's own components hold its parts, as when the prefab's parts were filled.
            if (filling == null) filling = new List<Component>();
            int had = filling.Count;
            if (built.Count > 0)
                foreach (Component c in built[0].components)
                    if (!ReferenceEquals(c, null) && !Cloner.IsEngineType(c.GetType())) filling.Add(c);
            try
            {
                foreach (GameObject go in built)
                    foreach (Component c in go.components.ToArray())
                        if (c.placeholder && !(c is Transform)) FillObject(c, go.transform, Depth);
            }
            finally { filling.RemoveRange(had, filling.Count - had); }
        }

        internal static GameObject NewGameObject(string name, Transform parent, bool asAsset)
        {
            GameObject go = new GameObject(name, true, true);
            go.placeholder = true;
            if (!ReferenceEquals(parent, null)) go.transform.SetParent(parent, false);
            go.notInScene = asAsset;
            return go;
        }

        internal static List<Component> Fill(Component target, int depth, bool fieldsArePrefabs = false)
        {
            var made = new List<Component>();
            if (ReferenceEquals(target, null) || target.isDestroyed) return made;
            target.placeholder = true;
            target.gameObject.placeholder = true;
            FillObject(target, target.transform, depth, fieldsArePrefabs, made);
            return made;
        }

        /// <summary>The components being filled, outermost first: the objects that hold the parts being made.</summary>
        [ThreadStatic] static List<Component> filling;

        static void FillObject(object target, Transform owner, int depth, bool fieldsArePrefabs = false, List<Component> made = null)
        {
            if (Cloner.IsEngineType(target.GetType())) return;   // only the game's own fields
            if (filling == null) filling = new List<Component>();
            Component holdingTarget = target as Component;
            if (!ReferenceEquals(holdingTarget, null)) filling.Add(holdingTarget);
            try { FillFields(target, owner, depth, fieldsArePrefabs, made); }
            finally { if (!ReferenceEquals(holdingTarget, null)) filling.RemoveAt(filling.Count - 1); }
        }

        static void FillFields(object target, Transform owner, int depth, bool fieldsArePrefabs, List<Component> made)
        {
            // The objects whose parent the class's code reaches, by type; where it reaches only one of a type's (a list
            // the code takes from that one's parent), the others of the type share its holder.
            var holders = new Dictionary<Type, Transform>();
            var parentRead = new List<FieldInfo>();
            if (!fieldsArePrefabs && !ReferenceEquals(owner, null))
                foreach (FieldInfo g in Cloner.SerializedFields(target.GetType()))
                    if (typeof(Object).IsAssignableFrom(g.FieldType) && !LooksLikePrefab(g.Name) && ParentRead(target.GetType(), g))
                        parentRead.Add(g);
            foreach (FieldInfo g in parentRead)
                if (parentRead.FindAll(other => other.FieldType == g.FieldType).Count == 1) holders[g.FieldType] = null;
            foreach (FieldInfo f in Cloner.SerializedFields(target.GetType()))
            {
                Type ft = f.FieldType;
                object value = f.GetValue(target);
                if (typeof(Object).IsAssignableFrom(ft))
                {
                    if (value != null) continue;
                    // A part's reference to another part of its own kind that its code does without (`linkedSlider != null`)
                    // stays empty: the prefab's parts of a kind are siblings that blanks can't tell apart.
                    if (!Cloner.IsEngineType(ft) && ft.IsInstanceOfType(target) && Marked(target.GetType(), f, "tested")) continue;
                    // A part's reference to the object that holds it (a staff's to its sheet music) is that object.
                    Component holding = typeof(Component).IsAssignableFrom(ft) ? Holding(ft, target) : null;
                    if (!ReferenceEquals(holding, null)) { f.SetValue(target, holding); continue; }
                    // A reference to another version of the object that holds it (its sibling class, e.g. the clipping
                    // menu where the input menu holds the part) stays empty: the prefab holds its own version only.
                    if (typeof(Component).IsAssignableFrom(ft) && HoldsSibling(ft, target)) continue;
                    // A part's reference to what an object above it holds in its one field of the type (the page's
                    // voice magnet that its paddle follows) is that one.
                    Component shared = typeof(Component).IsAssignableFrom(ft) && !LooksLikePrefab(f.Name) ? HeldAbove(ft, target) : null;
                    if (!ReferenceEquals(shared, null)) { f.SetValue(target, shared); continue; }
                    // An object whose parent the class's code reaches (`row.transform.parent`) gets a holder of its own,
                    // which the class's other objects of its type share (the prefab's row of buttons).
                    Transform holder = owner;
                    if (!LooksLikePrefab(f.Name) && holders.TryGetValue(ft, out holder))
                    {
                        if (ReferenceEquals(holder, null)) holders[ft] = holder = NewGameObject(f.Name + " holder", owner, false).transform;
                    }
                    else if (parentRead.Contains(f)) holder = NewGameObject(f.Name + " holder", owner, false).transform;
                    else holder = PanelNamed(target, f) ?? owner;
                    // A fader whose being shown the class's code reads (`field.gameObject.activeSelf`) was saved hidden: off.
                    bool off = typeof(Component).IsAssignableFrom(ft) && HidesItself(ft) && ActiveRead(target.GetType(), f);
                    // A part with its own Update that the class's code switches off and on (shown once set up): hidden too.
                    off = off || typeof(Component).IsAssignableFrom(ft) && HasOwnUpdate(ft) && SwitchedOffAndOn(target.GetType(), f);
                    // A template that the class's code also adds to its live parts is one of them (a child), not a prefab.
                    bool part = !fieldsArePrefabs && LooksLikePrefab(f.Name) && UsedAsPart(target.GetType(), f);
                    Object blank = off ? Blank(ft, f.Name, null, depth - 1, true) : Blank(ft, f.Name, holder, depth - 1, fieldsArePrefabs, part);
                    if (off && blank is Component)
                    {
                        GameObject held = ((Component)blank).gameObject;
                        held.SetActive(false);
                        held.notInScene = fieldsArePrefabs;
                        if (!ReferenceEquals(holder, null)) held.transform.SetParent(holder, false);
                    }
                    if (!ReferenceEquals(blank, null)) f.SetValue(target, blank);
                    if (made != null && blank is Component) made.Add((Component)blank);
                    continue;
                }
                Type element = ft.IsArray && ft.GetArrayRank() == 1 ? ft.GetElementType()
                    : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
                if (element != null && typeof(Object).IsAssignableFrom(element) && (value == null || ((IList)value).Count == 0))
                {
                    // Engine objects in a list: as many blanks as the class's own code reads at fixed indices, or one
                    // for each item the start names.
                    string[] items = null;
                    if (EngineLoop.PrefabItems != null) EngineLoop.PrefabItems.TryGetValue(target.GetType().Name + "." + f.Name, out items);
                    int count = items != null ? items.Length : IndexedCount(target.GetType(), f);
                    if (value != null && count == 0) continue;
                    IList list = ft.IsArray ? (IList)Array.CreateInstance(element, count) : (IList)Activator.CreateInstance(ft);
                    for (int i = 0; i < count; i++)
                    {
                        Object blank = Blank(element, f.Name + " " + i, owner, depth - 1, fieldsArePrefabs);
                        if (items != null && items[i] != null) ShowLabel(blank, items[i]);
                        if (ft.IsArray) list[i] = blank; else list.Add(blank);
                        if (made != null && blank is Component) made.Add((Component)blank);
                    }
                    f.SetValue(target, list);
                    continue;
                }
                if (value == null)
                {
                    if (ft == typeof(string)) f.SetValue(target, string.Empty);
                    // Other values in an array (colours, numbers): as many blanks as the class's own code reads at fixed indices.
                    else if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), ft.GetElementType().IsValueType ? IndexedCount(target.GetType(), f) : 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(ft));
                    else if (Cloner.IsSerializableClass(ft) && (depth > 0 || Cloner.IsEngineType(ft)))
                    {
                        // The engine's own serializable classes (a UnityEvent) come new too, as deserialization makes them.
                        object instance = Cloner.NewInstance(ft);
                        if (depth > 0 && !Cloner.IsEngineType(ft)) FillObject(instance, owner, depth - 1);
                        f.SetValue(target, instance);
                    }
                }
                else if (depth > 0 && !(value is string) && Cloner.IsSerializableClass(value.GetType()) && !Cloner.IsEngineType(value.GetType()))
                {
                    FillObject(value, owner, depth - 1);
                }
            }
        }

        /// <summary>A held item's label: the Text it shows (its own field's, else one below it; else a Text child) says it.</summary>
        static void ShowLabel(Object item, string label)
        {
            Component component = item as Component;
            GameObject go = item as GameObject ?? (ReferenceEquals(component, null) ? null : component.gameObject);
            if (ReferenceEquals(go, null)) return;
            UI.Text text = null;
            if (!ReferenceEquals(component, null))
                foreach (FieldInfo g in Cloner.SerializedFields(component.GetType()))
                    if (ReferenceEquals(text, null) && g.FieldType == typeof(UI.Text)) text = g.GetValue(component) as UI.Text;
            if (ReferenceEquals(text, null))
            {
                UI.Text[] below = go.GetComponentsInChildren<UI.Text>(true);
                text = below.Length > 0 ? below[0] : NewGameObject("Text", go.transform, go.notInScene).AddComponent<UI.Text>();
            }
            text.text = label;
        }

        /// <summary>The nearest component being filled above the target that the field's type takes, if any.</summary>
        static Component Holding(Type fieldType, object target)
        {
            for (int i = filling.Count - 1; i >= 0; i--)
                if (!ReferenceEquals(filling[i], target) && fieldType.IsInstanceOfType(filling[i]) && !Cloner.IsEngineType(filling[i].GetType()))
                    return filling[i];
            return null;
        }

        /// <summary>The component of the game's type that the nearest component being filled above the target holds in
        /// its one field of that type (not a prefab's field), if it is filled already.</summary>
        static Component HeldAbove(Type fieldType, object target)
        {
            if (Cloner.IsEngineType(fieldType)) return null;
            for (int i = filling.Count - 1; i >= 0; i--)
            {
                if (ReferenceEquals(filling[i], target) || Cloner.IsEngineType(filling[i].GetType())) continue;
                FieldInfo only = null;
                int count = 0;
                foreach (FieldInfo g in Cloner.SerializedFields(filling[i].GetType()))
                    if (g.FieldType == fieldType) { only = g; count++; }
                if (count != 1) continue;
                Component held = LooksLikePrefab(only.Name) ? null : only.GetValue(filling[i]) as Component;
                if (!ReferenceEquals(held, null) && held.placeholder && !ReferenceEquals(held, target)) return held;
            }
            return null;
        }

        /// <summary>Whether a component being filled above the target is another version of the field's type: both
        /// closed over the same generic base class of the game's (TroubleshootMenu&lt;TroubleshootInputMenu&gt; and
        /// TroubleshootMenu&lt;TroubleshootClippingMenu&gt;), the nearest generic base of each.</summary>
        static bool HoldsSibling(Type fieldType, object target)
        {
            Type fieldBase = NearestGenericBase(fieldType);
            if (fieldBase == null) return false;
            for (int i = filling.Count - 1; i >= 0; i--)
                if (!ReferenceEquals(filling[i], target) && !Cloner.IsEngineType(filling[i].GetType()) && NearestGenericBase(filling[i].GetType()) == fieldBase)
                    return true;
            return false;
        }

        static Type NearestGenericBase(Type type)
        {
            for (Type t = type.BaseType; t != null && !Cloner.IsEngineType(t); t = t.BaseType)
                if (t.IsGenericType) return t.GetGenericTypeDefinition();
            return null;
        }

        /// <summary>A part of a prefab (a behaviour on a child of it, or on the given object of the prefab), filled as a
        /// prefab's part is: its references to the prefab's own components (a page's part's to its page) are those.</summary>
        internal static Component PartOf(GameObject prefab, Type type, GameObject on = null)
        {
            if (filling == null) filling = new List<Component>();
            int had = filling.Count;
            foreach (Component c in prefab.components)
                if (!ReferenceEquals(c, null) && !Cloner.IsEngineType(c.GetType())) filling.Add(c);
            try { return ReferenceEquals(on, null) ? NewObjectWith(type, type.Name, prefab.transform, true, Depth) : AddHeld(on, type, true, Depth); }
            finally { filling.RemoveRange(had, filling.Count - had); }
        }

        /// <summary>A blank object of an engine-object type, or null where the type can't have one.</summary>
        internal static Object Blank(Type type, string name, Transform owner, int depth, bool prefab = false, bool part = false)
        {
            if (type.IsAbstract && typeof(Component).IsAssignableFrom(type)) type = ConcreteKind(type);
            if (type == null || type.IsAbstract || type.IsInterface || type == typeof(Object)) return null;
            prefab = !part && (prefab || LooksLikePrefab(name));
            Transform parent = prefab ? null : owner;

            if (type == typeof(GameObject)) return NewGameObject(name, parent, prefab);
            if (type == typeof(Transform) || type == typeof(RectTransform)) return NewGameObject(name, parent, prefab).transform;
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour)) return null;
                // A prefab held in a field is a prefab of its own: filled Depth levels below itself, as its instances are
                // (the code reads it to revert a pooled instance to it); one of a type already being filled so keeps depth.
                if (prefab && LooksLikePrefab(name) && depth < Depth && fillingPrefabs.Add(type))
                {
                    try { return NewObjectWith(type, name, null, true, Depth); }
                    finally { fillingPrefabs.Remove(type); }
                }
                return NewObjectWith(type, name, parent, prefab, depth);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                ScriptableObject so = ScriptableObject.CreateInstance(type);
                if (!ReferenceEquals(so, null) && depth > 0) FillObject(so, owner, depth);
                return so;
            }
            return BlankAsset(type, name);
        }

        /// <summary>What a field of an abstract engine component type (Graphic, Selectable, ...) held in the prefab: one of
        /// its concrete kinds, the nearest below it that the engine declares (by name among equals: Graphic -> Image).
        /// Null for the game's own abstract types and for Component, Behaviour and MonoBehaviour.</summary>
        static Type ConcreteKind(Type type)
        {
            return Cloner.IsEngineType(type) ? NearestKind(type) : null;
        }

        /// <summary>The nearest concrete kind below the type that its assembly declares (by name among equals), or null.</summary>
        static Type NearestKind(Type type)
        {
            if (type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour)) return null;
            Type best = null;
            int bestDepth = int.MaxValue;
            foreach (Type t in type.Assembly.GetTypes())
            {
                if (t.IsAbstract || t.IsGenericTypeDefinition || !t.IsSubclassOf(type)) continue;
                int d = 0;
                for (Type b = t; b != type; b = b.BaseType) d++;
                if (d < bestDepth || d == bestDepth && string.CompareOrdinal(t.Name, best.Name) < 0) { best = t; bestDepth = d; }
            }
            return best;
        }

        /// <summary>An empty asset (Texture2D, Sprite, Material, AudioClip, ...) made with its plainest constructor.</summary>
        internal static Object BlankAsset(Type type, string name)
        {
            if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type)) return null;
            Object asset = null;
            try
            {
                ConstructorInfo plain = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (plain != null) asset = (Object)plain.Invoke(null);
                else
                {
                    foreach (ConstructorInfo ctor in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        ParameterInfo[] ps = ctor.GetParameters();
                        object[] args = new object[ps.Length];
                        bool ok = true;
                        for (int i = 0; i < ps.Length && ok; i++)
                        {
                            if (ps[i].ParameterType == typeof(int)) args[i] = 1;
                            else if (ps[i].ParameterType == typeof(string)) args[i] = name;
                            else ok = false;
                        }
                        if (!ok) continue;
                        asset = (Object)ctor.Invoke(args);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("No placeholder for " + type.Name + ": " + (e.InnerException ?? e).Message);
                return null;
            }
            if (!ReferenceEquals(asset, null)) asset.name = name;
            return asset;
        }

        // ---- what the game's code does with what it asks for, read from its IL

        struct Op { public OpCode Code; public long Operand; }

        static readonly Dictionary<Type, Dictionary<string, int>> indexedCounts = new Dictionary<Type, Dictionary<string, int>>();
        static readonly Dictionary<MethodBase, Dictionary<Type, bool>> probes = new Dictionary<MethodBase, Dictionary<Type, bool>>();
        static readonly OpCode[] oneByteOps = new OpCode[0x100], twoByteOps = new OpCode[0x100];
        static bool opsKnown;

        /// <summary>The object of a panel that shows and hides itself (a fader) whose field names the start of this field's
        /// name (`NoResultsSearch` for `NoResultsSearchTerm`): the prefab holds the field's object inside the panel.</summary>
        static Transform PanelNamed(object target, FieldInfo field)
        {
            foreach (FieldInfo panel in Cloner.SerializedFields(target.GetType()))
            {
                if (panel == field || panel.Name.Length >= field.Name.Length || !field.Name.StartsWith(panel.Name, StringComparison.OrdinalIgnoreCase)) continue;
                Component held = panel.GetValue(target) as Component;
                if (!ReferenceEquals(held, null) && held.placeholder && HidesItself(held.GetType())) return held.transform;
            }
            return null;
        }

        static readonly Dictionary<Type, bool> hidesItself = new Dictionary<Type, bool>();
        static readonly HashSet<Type> fillingPrefabs = new HashSet<Type>();

        /// <summary>Whether the type's own Update (or its game bases') switches its object off: `gameObject.SetActive(false)`.</summary>
        static bool HidesItself(Type type)
        {
            bool hides;
            if (hidesItself.TryGetValue(type, out hides)) return hides;
            for (Type t = type; t != null && !hides && !Cloner.IsEngineType(t) && t != typeof(object); t = t.BaseType)
            {
                MethodInfo update = t.GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (update == null) continue;
                List<Op> ops = Decode(update);
                for (int i = 0; i + 2 < ops.Count && !hides; i++)
                    hides = Callee(update, ops[i]) is MethodBase get && get.Name == "get_gameObject" && ConstantOf(ops[i + 1]) == 0
                            && Callee(update, ops[i + 2]) is MethodBase set && set.Name == "SetActive";
            }
            hidesItself[type] = hides;
            return hides;
        }

        /// <summary>Whether the game's type (or a game base) declares an Update.</summary>
        static bool HasOwnUpdate(Type type)
        {
            for (Type t = type; t != null && !Cloner.IsEngineType(t) && t != typeof(object); t = t.BaseType)
                if (t.GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null)
                    return true;
            return false;
        }

        /// <summary>Whether the code of the type (and of its game bases) switches the field's object both off and on.</summary>
        static bool SwitchedOffAndOn(Type type, FieldInfo field) { return Marked(type, field, "on") && Marked(type, field, "off"); }

        /// <summary>Whether the code of the type (and of its game bases) reads whether the field's object is active.</summary>
        static bool ActiveRead(Type type, FieldInfo field) { return Marked(type, field, "active"); }

        /// <summary>Whether the class's own code adds the field's object to one of its lists (`staves.Add(staffPrototype)`).</summary>
        static bool UsedAsPart(Type type, FieldInfo field) { return Marked(type, field, "part"); }

        /// <summary>Whether the code of the type (and of its game bases) reaches the parent of the field's object.</summary>
        static bool ParentRead(Type type, FieldInfo field) { return Marked(type, field, "parent"); }

        /// <summary>Whether the code of the type (or of a game base) does to the field what the mark names (ReadIndices' "field mark" keys).</summary>
        static bool Marked(Type type, FieldInfo field, string mark)
        {
            string key = field.Module.Name + ":" + field.MetadataToken + " " + mark;
            for (Type t = type; t != null && !Cloner.IsEngineType(t) && t != typeof(object); t = t.BaseType)
                if (ReadIndices(t).ContainsKey(key)) return true;
            return false;
        }

        /// <summary>1 + the highest fixed index at which the code of the type (and of its game bases) reads the field, else 0.</summary>
        internal static int IndexedCount(Type type, FieldInfo field)
        {
            string key = field.Module.Name + ":" + field.MetadataToken;
            int count = 0, n;
            for (Type t = type; t != null && !Cloner.IsEngineType(t) && t != typeof(object); t = t.BaseType)
                if (ReadIndices(t).TryGetValue(key, out n) && n > count) count = n;
            return count;
        }

        // `field[constant]` in the methods of the type and its nested types (lambdas, coroutines): ldfld F, ldc.i4 N,
        // then ldelem/ldelema or a list's get_Item.
        static Dictionary<string, int> ReadIndices(Type type)
        {
            Dictionary<string, int> found;
            if (indexedCounts.TryGetValue(type, out found)) return found;
            found = new Dictionary<string, int>();
            indexedCounts[type] = found;
            var types = new List<Type> { type };
            for (int i = 0; i < types.Count; i++)
                types.AddRange(types[i].GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic));
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (Type t in types)
            {
                var methods = new List<MethodBase>(t.GetMethods(all));
                methods.AddRange(t.GetConstructors(all));
                foreach (MethodBase m in methods)
                {
                    List<Op> ops = Decode(m);
                    for (int i = 0; i + 2 < ops.Count; i++)
                    {
                        if (ops[i].Code == OpCodes.Ldfld && NullTest(m, ops, i + 1))
                        {
                            // `field != null`: the class does without the object where its prefab holds none.
                            FieldInfo tested = Resolve(() => m.Module.ResolveField((int)ops[i].Operand, TypeArgs(m), MethodArgs(m)));
                            if (tested != null) found[tested.Module.Name + ":" + tested.MetadataToken + " tested"] = 1;
                        }
                        if (ops[i].Code == OpCodes.Ldfld && Callee(m, ops[i + 1]) is MethodBase toTransform && toTransform.Name == "get_transform"
                            && Callee(m, ops[i + 2]) is MethodBase toParent && toParent.Name == "get_parent")
                        {
                            // `field.transform.parent`: the object sits in a holder of its own in the prefab.
                            FieldInfo held = Resolve(() => m.Module.ResolveField((int)ops[i].Operand, TypeArgs(m), MethodArgs(m)));
                            if (held != null) found[held.Module.Name + ":" + held.MetadataToken + " parent"] = 1;
                            continue;
                        }
                        if (ops[i].Code == OpCodes.Ldfld && Callee(m, ops[i + 1]) is MethodBase add && add.Name == "Add"
                            && add.DeclaringType != null && add.DeclaringType.IsGenericType && add.DeclaringType.GetGenericTypeDefinition() == typeof(List<>))
                        {
                            // `list.Add(field)`: the object is one of the class's live parts, whatever its name says.
                            FieldInfo part = Resolve(() => m.Module.ResolveField((int)ops[i].Operand, TypeArgs(m), MethodArgs(m)));
                            if (part != null) found[part.Module.Name + ":" + part.MetadataToken + " part"] = 1;
                            continue;
                        }
                        if (ops[i].Code == OpCodes.Ldfld && ops[i + 1].Code == OpCodes.Ldlen && i + 3 < ops.Count
                            && (ops[i + 2].Code == OpCodes.Rem || ops[i + 2].Code == OpCodes.Conv_I4 && ops[i + 3].Code == OpCodes.Rem))
                        {
                            // `field[n % field.Length]`: an array the code indexes modulo its own length held at least one.
                            FieldInfo cycled = Resolve(() => m.Module.ResolveField((int)ops[i].Operand, TypeArgs(m), MethodArgs(m)));
                            if (cycled != null && !found.ContainsKey(cycled.Module.Name + ":" + cycled.MetadataToken)) found[cycled.Module.Name + ":" + cycled.MetadataToken] = 1;
                            continue;
                        }
                        if (ops[i].Code == OpCodes.Ldfld && i + 3 < ops.Count && Callee(m, ops[i + 1]) is MethodBase ofObject && ofObject.Name == "get_gameObject"
                            && (ConstantOf(ops[i + 2]) == 0 || ConstantOf(ops[i + 2]) == 1)
                            && Callee(m, ops[i + 3]) is MethodBase setActive && setActive.Name == "SetActive")
                        {
                            // `field.gameObject.SetActive(false|true)`: the class switches the object off or on.
                            FieldInfo switched = Resolve(() => m.Module.ResolveField((int)ops[i].Operand, TypeArgs(m), MethodArgs(m)));
                            if (switched != null) found[switched.Module.Name + ":" + switched.MetadataToken + (ConstantOf(ops[i + 2]) == 1 ? " on" : " off")] = 1;
                            continue;
                        }
                        if (ops[i].Code == OpCodes.Ldfld && Callee(m, ops[i + 1]) is MethodBase toObject && toObject.Name == "get_gameObject"
                            && Callee(m, ops[i + 2]) is MethodBase isActive && isActive.Name == "get_activeSelf")
                        {
                            // `field.gameObject.activeSelf`: the class reads its state from the object being on.
                            FieldInfo shown = Resolve(() => m.Module.ResolveField((int)ops[i].Operand, TypeArgs(m), MethodArgs(m)));
                            if (shown != null) found[shown.Module.Name + ":" + shown.MetadataToken + " active"] = 1;
                            continue;
                        }
                        int byEnum = ops[i].Code == OpCodes.Ldfld ? EnumIndexCount(m, ops, i) : 0;
                        if (byEnum > 0)
                        {
                            // `field[(int)value]` with an enum value: the array held one for each value of the enum.
                            FieldInfo byValue = Resolve(() => m.Module.ResolveField((int)ops[i].Operand, TypeArgs(m), MethodArgs(m)));
                            string valueKey = byValue == null ? null : byValue.Module.Name + ":" + byValue.MetadataToken;
                            int had;
                            if (valueKey != null && (!found.TryGetValue(valueKey, out had) || had < byEnum)) found[valueKey] = byEnum;
                            continue;
                        }
                        int index = ops[i].Code == OpCodes.Ldfld ? ConstantOf(ops[i + 1]) : -1;
                        if (index < 0) continue;
                        bool reads = ops[i + 2].Code.Name.StartsWith("ldelem") || Callee(m, ops[i + 2]) is MethodBase get && get.Name == "get_Item";
                        if (!reads) continue;
                        FieldInfo f = Resolve(() => m.Module.ResolveField((int)ops[i].Operand, TypeArgs(m), MethodArgs(m)));
                        if (f == null) continue;
                        string key = f.Module.Name + ":" + f.MetadataToken;
                        int n;
                        if (!found.TryGetValue(key, out n) || n < index + 1) found[key] = index + 1;
                    }
                }
            }
            return found;
        }

        /// <summary>Whether the game's code that asks a placeholder for the component uses it as one the prefab must
        /// have held: false when the asking method tests what GetComponent gives for null (`?? AddComponent`,
        /// `if (x == null)`, `x?.`), or when the engine's or a library's own code asks.</summary>
        static bool AskedAsHeld(Type type)
        {
            foreach (System.Diagnostics.StackFrame frame in new System.Diagnostics.StackTrace(false).GetFrames())
            {
                MethodBase m = frame.GetMethod();
                if (m == null) return true;
                Type t = m.DeclaringType;
                if (t == typeof(Placeholders) || t == typeof(GameObject) || t == typeof(Component)) continue;
                if (t != null && Cloner.IsEngineType(t)) return false;
                return !Probes(m, type);
            }
            return true;
        }

        static bool Probes(MethodBase method, Type type)
        {
            Dictionary<Type, bool> known;
            if (!probes.TryGetValue(method, out known)) probes[method] = known = new Dictionary<Type, bool>();
            bool probing;
            if (known.TryGetValue(type, out probing)) return probing;
            List<Op> ops = Decode(method);
            for (int i = 0; i < ops.Count && !probing; i++)
            {
                MethodBase callee = Callee(method, ops[i]);
                if (callee == null || callee.Name != "GetComponent" && callee.Name != "GetComponentInChildren" || !Cloner.IsEngineType(callee.DeclaringType)) continue;
                Type asked = callee.IsGenericMethod ? callee.GetGenericArguments()[0]
                    : i >= 2 && ops[i - 2].Code == OpCodes.Ldtoken ? Resolve(() => method.Module.ResolveType((int)ops[i - 2].Operand, TypeArgs(method), MethodArgs(method))) : null;
                if (asked == type) probing = ResultTested(method, ops, i + 1);
            }
            known[type] = probing;
            return probing;
        }

        // The result tested at once, or kept in a local, field or property that the method tests after (a test before,
        // as in a getter that caches it, is no test of the result).
        static bool ResultTested(MethodBase method, List<Op> ops, int next)
        {
            if (next >= ops.Count) return false;
            if (NullTest(method, ops, next)) return true;
            Op store = ops[next];
            int local = LocalIndex(store, "stloc");
            MethodBase setter = Callee(method, store);
            string getter = setter != null && setter.Name.StartsWith("set_") ? "get_" + setter.Name.Substring(4) : null;
            if (local < 0 && store.Code != OpCodes.Stfld && getter == null) return false;
            for (int k = next + 1; k + 1 < ops.Count; k++)
            {
                bool load = local >= 0 ? LocalIndex(ops[k], "ldloc") == local
                    : store.Code == OpCodes.Stfld ? ops[k].Code == OpCodes.Ldfld && ops[k].Operand == store.Operand
                    : Callee(method, ops[k]) is MethodBase get && get.Name == getter && get.DeclaringType == setter.DeclaringType;
                if (load && NullTest(method, ops, k + 1)) return true;
            }
            return false;
        }

        // brtrue/brfalse (also after dup: `??`, `?.`), `== null` / `!= null`, or the bool conversion of an engine object.
        static bool NullTest(MethodBase method, List<Op> ops, int k)
        {
            if (k < ops.Count && ops[k].Code == OpCodes.Dup) k++;
            if (k >= ops.Count) return false;
            OpCode c = ops[k].Code;
            if (c == OpCodes.Brtrue || c == OpCodes.Brtrue_S || c == OpCodes.Brfalse || c == OpCodes.Brfalse_S) return true;
            if (c == OpCodes.Ldnull && k + 1 < ops.Count)
            {
                MethodBase compare = Callee(method, ops[k + 1]);
                return ops[k + 1].Code == OpCodes.Ceq || ops[k + 1].Code == OpCodes.Cgt_Un
                       || compare != null && (compare.Name == "op_Equality" || compare.Name == "op_Inequality" || compare.Name == "Equals");
            }
            MethodBase convert = Callee(method, ops[k]);
            return convert != null && convert.Name == "op_Implicit" && ((MethodInfo)convert).ReturnType == typeof(bool);
        }

        static int LocalIndex(Op op, string kind)
        {
            string name = op.Code.Name;
            if (!name.StartsWith(kind) || name.StartsWith(kind + "a")) return -1;
            return name.Length == kind.Length + 2 && char.IsDigit(name[name.Length - 1]) ? name[name.Length - 1] - '0' : (int)op.Operand;
        }

        /// <summary>For `ldfld array, (a value of an enum type: `link.Icon`, `anchor.Side.Invert()`), ldelem` (or a list's
        /// get_Item): 1 + the enum's highest value, else 0.</summary>
        static int EnumIndexCount(MethodBase m, List<Op> ops, int i)
        {
            for (int j = i + 2; j < ops.Count && j <= i + 5; j++)
            {
                if (!ops[j].Code.Name.StartsWith("ldelem") && !(Callee(m, ops[j]) is MethodBase item && item.Name == "get_Item")) continue;
                Op before = ops[j - 1];
                Type valueType = null;
                if (Callee(m, before) is MethodInfo getter) valueType = getter.ReturnType;
                else if (before.Code == OpCodes.Ldfld || before.Code == OpCodes.Ldsfld)
                {
                    FieldInfo value = Resolve(() => m.Module.ResolveField((int)before.Operand, TypeArgs(m), MethodArgs(m)));
                    if (value != null) valueType = value.FieldType;
                }
                if (valueType == null || !valueType.IsEnum) return 0;
                int count = 0;
                foreach (object v in Enum.GetValues(valueType)) count = Math.Max(count, Convert.ToInt32(v) + 1);
                return count;
            }
            return 0;
        }

        static MethodBase Callee(MethodBase method, Op op)
        {
            if (op.Code != OpCodes.Call && op.Code != OpCodes.Callvirt) return null;
            return Resolve(() => method.Module.ResolveMethod((int)op.Operand, TypeArgs(method), MethodArgs(method)));
        }

        static Type[] TypeArgs(MethodBase m) { return m.DeclaringType != null && m.DeclaringType.IsGenericType ? m.DeclaringType.GetGenericArguments() : null; }
        static Type[] MethodArgs(MethodBase m) { return m.IsGenericMethod ? m.GetGenericArguments() : null; }

        static T Resolve<T>(Func<T> resolve) where T : class
        {
            try { return resolve(); }
            catch (Exception) { return null; }   // a token this method's context can't resolve
        }

        static int ConstantOf(Op op)
        {
            if (op.Code == OpCodes.Ldc_I4_S || op.Code == OpCodes.Ldc_I4) return (int)op.Operand;
            string name = op.Code.Name;   // ldc.i4.0 … ldc.i4.8
            return name.StartsWith("ldc.i4.") && name.Length == 8 && char.IsDigit(name[7]) ? name[7] - '0' : -1;
        }

        static List<Op> Decode(MethodBase method)
        {
            var ops = new List<Op>();
            MethodBody body = method.GetMethodBody();
            if (body == null) return ops;
            byte[] il = body.GetILAsByteArray();
            if (!opsKnown)
            {
                foreach (FieldInfo f in typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    OpCode code = (OpCode)f.GetValue(null);
                    if (code.Size == 1) oneByteOps[(ushort)code.Value] = code; else twoByteOps[(ushort)code.Value & 0xff] = code;
                }
                opsKnown = true;
            }
            for (int pos = 0; pos < il.Length;)
            {
                byte first = il[pos++];
                Op op = new Op { Code = first == 0xFE ? twoByteOps[il[pos++]] : oneByteOps[first] };
                int size;
                switch (op.Code.OperandType)
                {
                    case OperandType.InlineNone: size = 0; break;
                    case OperandType.ShortInlineBrTarget: case OperandType.ShortInlineI: case OperandType.ShortInlineVar: size = 1; break;
                    case OperandType.InlineVar: size = 2; break;
                    case OperandType.InlineI8: case OperandType.InlineR: size = 8; break;
                    case OperandType.InlineSwitch: size = 4 + 4 * BitConverter.ToInt32(il, pos); break;
                    default: size = 4; break;
                }
                for (int b = Math.Min(size, 8) - 1; b >= 0; b--) op.Operand = (op.Operand << 8) | il[pos + b];
                if (op.Code.OperandType == OperandType.ShortInlineI) op.Operand = (sbyte)il[pos];
                pos += size;
                ops.Add(op);
            }
            return ops;
        }
    }
}
