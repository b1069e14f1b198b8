// The frame loop of the Unity engine stand-in (what the Unity player does every frame): Step runs one frame
// (time advances, pending Start, FixedUpdate, Update, coroutines and Invoke, LateUpdate, end-of-frame coroutines,
// then the objects destroyed during the frame go); Run runs frames until Application.Quit; PressKey runs one frame with a
// key down (the input device); Reset clears everything.
// It also keeps the registry of live objects and the MonoBehaviour lifecycle (messages found by name, cached per type).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        enum Msg { Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationQuit, OnRectTransformDimensionsChange, OnApplicationFocus, OnApplicationPause }

        static readonly string[] MsgNames = Enum.GetNames(typeof(Msg));
        static readonly object[] NoArgs = null;
        static readonly object[] FocusArgs = { true };       // OnApplicationFocus(true) as the player starts
        static readonly object[] PauseArgs = { false };      // OnApplicationPause(false) as the player starts
        static readonly Dictionary<Type, MethodInfo[]> messageCache = new Dictionary<Type, MethodInfo[]>();

        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<ScriptableObject> scriptableObjects = new List<ScriptableObject>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<AsyncOperation> operations = new List<AsyncOperation>();

        struct PendingDestroy { public Object target; public float due; }
        static readonly List<PendingDestroy> destroyQueue = new List<PendingDestroy>();

        class InvokeEntry { public MonoBehaviour target; public string method; public float due; public float repeat; }
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();

        internal static Action beforeFrame;     // work queued for the start of the next frame (scene loads)

        static float frameTime = 1f / 60f;

        /// <summary>Game time that one Step advances (unscaled); 1/60 s unless set.</summary>
        public static float FrameTime
        {
            get { return frameTime; }
            set { frameTime = value > 0f ? value : 1f / 60f; }
        }

        // ------------------------------------------------------------------ the frame

        public static void Step()
        {
            Time.Advance(frameTime);

            Action before = beforeFrame;
            beforeFrame = null;
            if (before != null) Guard(before);

            RunStarts();

            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.startCalled && b.isActiveAndEnabled && !b.isDestroyed) Send(b, Msg.FixedUpdate);
            RunCoroutines(Coroutine.Wait.FixedUpdate);

            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.startCalled && b.isActiveAndEnabled && !b.isDestroyed) Send(b, Msg.Update);

            RunCoroutines(Coroutine.Wait.NextFrame);
            RunInvokes();
            RunStarts();

            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.startCalled && b.isActiveAndEnabled && !b.isDestroyed) Send(b, Msg.LateUpdate);

            RunCoroutines(Coroutine.Wait.EndOfFrame);
            PollOperations();
            RunDestroys();
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames && !Application.quitRequested; i++) Step();
            if (Application.quitRequested) Quit();
        }

        /// <summary>Whether the game has asked to quit (Application.Quit); Run then stops.</summary>
        public static bool QuitRequested { get { return Application.quitRequested; } }

        /// <summary>One frame with the key down from its start (GetKeyDown and GetKey true during it), then up: a press of a device's key.</summary>
        public static void PressKey(KeyCode key)
        {
            Input.keysDown.Add(key);
            try { Step(); }
            finally { Input.keysDown.Clear(); }
        }

        /// <summary>The application paused (true) or resumed (false), as a device does while something else has the
        /// screen (Handheld's full-screen movie): OnApplicationPause to every started behaviour.</summary>
        internal static void PauseApplication(bool paused)
        {
            object[] args = { paused };
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.startCalled && !b.isDestroyed) Send(b, Msg.OnApplicationPause, args);
        }

        static bool quitSent;

        static void Quit()
        {
            if (quitSent) return;
            quitSent = true;
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (!b.isDestroyed) Send(b, Msg.OnApplicationQuit);
            PlayerPrefs.Save();
        }

        public static void Reset()
        {
            // Objects made while others are destroyed (an OnDestroy handing work to a dispatcher it makes anew) go too.
            for (int pass = 0; pass < 5 && gameObjects.Exists(go => !go.isDestroyed && ReferenceEquals(go.transform.parentTransform, null)); pass++)
                Guard(() => DestroyTogether(gameObjects.FindAll(go => !go.isDestroyed && ReferenceEquals(go.transform.parentTransform, null))));
            foreach (ScriptableObject so in scriptableObjects.ToArray()) so.isDestroyed = true;
            gameObjects.Clear();
            behaviours.Clear();
            scriptableObjects.Clear();
            pendingStart.Clear();
            coroutines.Clear();
            operations.Clear();
            destroyQueue.Clear();
            invokes.Clear();
            beforeFrame = null;
            quitSent = false;
            frameTime = 1f / 60f;
            Time.Reset();
            Application.ResetState();
            PlayerPrefs.ResetCache();
            Resources.ResetCache();
            UnityEngine.SceneManagement.SceneManager.ResetState();
        }

        // ------------------------------------------------------------------ registry

        internal static void Register(GameObject go) { gameObjects.Add(go); }
        internal static void Register(MonoBehaviour b) { behaviours.Add(b); }
        internal static void Register(ScriptableObject so) { scriptableObjects.Add(so); }
        internal static void Track(AsyncOperation op) { operations.Add(op); }

        internal static GameObject[] AllGameObjects() { return gameObjects.ToArray(); }

        internal static int RootIndex(GameObject go)
        {
            int i = 0;
            foreach (GameObject g in gameObjects)
            {
                if (ReferenceEquals(g, go)) return i;
                if (ReferenceEquals(g.transform.parentTransform, null)) i++;
            }
            return 0;
        }

        internal static IEnumerable<Object> FindLiveObjects(Type type, bool includeInactive)
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (go.isDestroyed || !(includeInactive || go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.components.ToArray())
                    if (!c.isDestroyed && type.IsInstanceOfType(c)) yield return c;
            }
            foreach (ScriptableObject so in scriptableObjects.ToArray())
                if (!so.isDestroyed && type.IsInstanceOfType(so)) yield return so;
        }

        // ------------------------------------------------------------------ messages

        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition) return m;
            return null;
        }

        static MethodInfo[] MessagesOf(Type type)
        {
            MethodInfo[] methods;
            if (messageCache.TryGetValue(type, out methods)) return methods;
            methods = new MethodInfo[MsgNames.Length];
            for (int i = 0; i < MsgNames.Length; i++)
            {
                MethodInfo m = null;
                Type[] parameters = i >= (int)Msg.OnApplicationFocus ? new Type[] { typeof(bool) } : Type.EmptyTypes;
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                    m = t.GetMethod(MsgNames[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
                methods[i] = m;
            }
            messageCache[type] = methods;
            return methods;
        }

        static void Send(MonoBehaviour b, Msg msg, object[] args = null)
        {
            MethodInfo m = MessagesOf(b.GetType())[(int)msg];
            if (m == null) return;
            object result;
            try
            {
                result = m.Invoke(b, args ?? (msg == Msg.OnApplicationFocus ? FocusArgs : msg == Msg.OnApplicationPause ? PauseArgs : NoArgs));
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return;
            }
            IEnumerator routine = result as IEnumerator;
            if (msg == Msg.Start && routine != null) StartCoroutine(b, routine, null);
        }

        static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // ------------------------------------------------------------------ lifecycle

        static List<GameObject> Subtree(GameObject root)
        {
            List<GameObject> list = new List<GameObject>();
            Stack<Transform> stack = new Stack<Transform>();
            stack.Push(root.transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                list.Add(t.owner);
                for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
            }
            return list;
        }

        /// <summary>Runs Awake/OnEnable on every behaviour of the tree that is now active and has not had them.</summary>
        internal static void ActivateTree(GameObject root)
        {
            foreach (GameObject go in Subtree(root))
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (!ReferenceEquals(b, null)) ActivateBehaviour(b);
                }
            }
        }

        internal static void ActivateBehaviour(MonoBehaviour b)
        {
            if (b.isDestroyed || ReferenceEquals(b.owner, null) || !b.owner.activeInHierarchy) return;
            if (!b.awakeCalled)
            {
                b.awakeCalled = true;
                Send(b, Msg.Awake);
                if (b.isDestroyed || !b.owner.activeInHierarchy) return;
            }
            if (b.enabled && !b.enableCalled)
            {
                b.enableCalled = true;
                Send(b, Msg.OnEnable);
                if (!b.startCalled && !b.startQueued)
                {
                    b.startQueued = true;
                    pendingStart.Add(b);
                }
            }
        }

        /// <summary>Runs OnDisable on every behaviour of the tree that is no longer active; stops their coroutines.</summary>
        internal static void DeactivateTree(GameObject root)
        {
            foreach (GameObject go in Subtree(root))
            {
                if (go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (!ReferenceEquals(b, null)) DeactivateBehaviour(b, true);
                }
            }
        }

        internal static void DeactivateBehaviour(MonoBehaviour b, bool objectInactive)
        {
            if (objectInactive) StopAllCoroutines(b);
            if (!b.enableCalled) return;
            b.enableCalled = false;
            Send(b, Msg.OnDisable);
        }

        internal static void OnParentChanged(Transform t, Transform oldParent)
        {
            DeactivateTree(t.owner);
            ActivateTree(t.owner);
            RectTransform rt = t as RectTransform;
            if (!ReferenceEquals(rt, null)) rt.NotifyIfResized(null);
        }

        /// <summary>Whether a behaviour of the object listens for OnRectTransformDimensionsChange.</summary>
        internal static bool ListensForDimensions(GameObject go)
        {
            foreach (Component c in go.components)
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (!ReferenceEquals(b, null) && MessagesOf(b.GetType())[(int)Msg.OnRectTransformDimensionsChange] != null) return true;
            }
            return false;
        }

        /// <summary>Sends OnRectTransformDimensionsChange to the behaviours of the object.</summary>
        internal static void DimensionsChanged(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (!ReferenceEquals(b, null) && b.enableCalled) Send(b, Msg.OnRectTransformDimensionsChange);
            }
        }

        /// <summary>Runs Start now on a behaviour that has not had it: one that was on its object since the object
        /// started and is only found now (a placeholder's held component, see Placeholders).</summary>
        internal static void StartNow(MonoBehaviour b)
        {
            if (b.startCalled || b.isDestroyed || !b.isActiveAndEnabled) return;
            b.startCalled = true;
            Send(b, Msg.Start);
        }

        static void RunStarts()
        {
            for (int round = 0; round < 10 && pendingStart.Count > 0; round++)
            {
                MonoBehaviour[] batch = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (MonoBehaviour b in batch)
                {
                    b.startQueued = false;
                    if (b.startCalled || b.isDestroyed || !b.isActiveAndEnabled) continue;
                    b.startCalled = true;
                    Send(b, Msg.OnApplicationFocus);
                    Send(b, Msg.OnApplicationPause);
                    if (b.isDestroyed || !b.isActiveAndEnabled) continue;
                    Send(b, Msg.Start);
                }
            }
        }

        // ------------------------------------------------------------------ destroy

        internal static void QueueDestroy(Object target, float delay)
        {
            PendingDestroy p;
            p.target = target;
            p.due = Time.time + (delay > 0f ? delay : 0f);
            destroyQueue.Add(p);
        }

        static void RunDestroys()
        {
            if (destroyQueue.Count == 0) return;
            List<Object> due = new List<Object>();
            for (int i = 0; i < destroyQueue.Count; i++)
            {
                if (destroyQueue[i].due <= Time.time)
                {
                    due.Add(destroyQueue[i].target);
                    destroyQueue.RemoveAt(i);
                    i--;
                }
            }
            foreach (Object o in due)
            {
                Object target = o;
                if (!target.isDestroyed) Guard(() => DestroyNow(target));
            }
        }

        internal static void DestroyNow(Object target)
        {
            GameObject go = target as GameObject;
            if (!ReferenceEquals(go, null)) { DestroyTogether(new GameObject[] { go }); return; }
            Transform tr = target as Transform;
            if (!ReferenceEquals(tr, null))
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            Component c = target as Component;
            if (!ReferenceEquals(c, null)) { DestroyComponent(c); return; }
            target.isDestroyed = true;
            ScriptableObject so = target as ScriptableObject;
            if (!ReferenceEquals(so, null)) scriptableObjects.Remove(so);
        }

        static void DestroyComponent(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (!ReferenceEquals(b, null))
            {
                DeactivateBehaviour(b, true);
                CancelInvokes(b, null);
                if (b.awakeCalled) Send(b, Msg.OnDestroy);
                behaviours.Remove(b);
            }
            c.isDestroyed = true;
            if (!ReferenceEquals(c.owner, null)) c.owner.components.Remove(c);
        }

        /// <summary>Destroys the objects' trees together, as the engine tears down a scene (a scene unloaded or
        /// replaced, the application quitting) or a destroyed object with its children: OnDisable on every behaviour
        /// of them, then OnDestroy on every one, and only then are they gone (equal to null, found no more).</summary>
        internal static void DestroyTogether(IEnumerable<GameObject> roots)
        {
            List<GameObject> tree = new List<GameObject>();
            foreach (GameObject root in roots)
                if (!root.isDestroyed && !root.beingDestroyed)
                {
                    root.beingDestroyed = true;
                    tree.AddRange(Subtree(root));
                }
            foreach (GameObject go in tree)
                foreach (Component c in go.components.ToArray())
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (!ReferenceEquals(b, null)) { DeactivateBehaviour(b, true); CancelInvokes(b, null); }
                }
            foreach (GameObject go in tree)
                foreach (Component c in go.components.ToArray())
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (!ReferenceEquals(b, null) && b.awakeCalled && !b.isDestroyed) Send(b, Msg.OnDestroy);
                }
            foreach (GameObject go in tree)
            {
                if (!go.beingDestroyed) continue;
                Transform parent = go.transform.parentTransform;
                if (!ReferenceEquals(parent, null)) parent.children.Remove(go.transform);
                go.transform.parentTransform = null;
            }
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.components)
                {
                    c.isDestroyed = true;
                    MonoBehaviour b = c as MonoBehaviour;
                    if (!ReferenceEquals(b, null)) behaviours.Remove(b);
                }
                go.isDestroyed = true;
                gameObjects.Remove(go);
            }
        }

        // ------------------------------------------------------------------ coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (owner.isDestroyed || ReferenceEquals(owner.owner, null) || !owner.owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine();
            co.owner = owner;
            co.routine = routine;
            co.methodName = methodName;
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void Finish(Coroutine co)
        {
            co.finished = true;
            co.stack.Clear();
            coroutines.Remove(co);
            // whoever waits on it goes on in the same frame, as in the engine
            foreach (Coroutine waiter in coroutines.ToArray())
            {
                if (waiter.finished || waiter.wait != Coroutine.Wait.OtherCoroutine || !ReferenceEquals(waiter.waitingFor, co)) continue;
                if (waiter.lastStepFrame == Time.frameCount && !inCoroutinePhase) continue;
                waiter.waitingFor = null;
                Advance(waiter);
            }
        }

        static bool inCoroutinePhase;

        static void Advance(Coroutine co)
        {
            co.lastStepFrame = Time.frameCount;
            co.wait = Coroutine.Wait.None;
            while (!co.finished)
            {
                if (co.stack.Count == 0) { Finish(co); return; }
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.finished) return;   // stopped from inside
                if (!moved) { co.stack.Pop(); continue; }
                object y = top.Current;
                if (y == null) { co.wait = Coroutine.Wait.NextFrame; return; }
                WaitForSeconds seconds = y as WaitForSeconds;
                if (seconds != null) { co.wait = Coroutine.Wait.Seconds; co.resumeAt = Time.time + seconds.seconds; return; }
                if (y is WaitForEndOfFrame) { co.wait = Coroutine.Wait.EndOfFrame; return; }
                if (y is WaitForFixedUpdate) { co.wait = Coroutine.Wait.FixedUpdate; return; }
                Coroutine other = y as Coroutine;
                if (other != null)
                {
                    if (other.finished) { co.wait = Coroutine.Wait.NextFrame; return; }
                    co.wait = Coroutine.Wait.OtherCoroutine;
                    co.waitingFor = other;
                    return;
                }
                AsyncOperation op = y as AsyncOperation;
                if (op != null) { co.wait = Coroutine.Wait.Operation; co.operation = op; return; }
                IEnumerator nested = y as IEnumerator;
                if (nested != null) { co.stack.Push(nested); continue; }
                co.wait = Coroutine.Wait.NextFrame;
                return;
            }
        }

        static void RunCoroutines(Coroutine.Wait phase)
        {
            if (coroutines.Count == 0) return;
            inCoroutinePhase = true;
            try { RunCoroutinesIn(phase); }
            finally { inCoroutinePhase = false; }
        }

        static void RunCoroutinesIn(Coroutine.Wait phase)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.finished) continue;
                bool ready;
                switch (co.wait)
                {
                    case Coroutine.Wait.EndOfFrame:
                        ready = phase == Coroutine.Wait.EndOfFrame;
                        break;
                    case Coroutine.Wait.FixedUpdate:
                        ready = phase == Coroutine.Wait.FixedUpdate && co.lastStepFrame != Time.frameCount;
                        break;
                    case Coroutine.Wait.NextFrame:
                        ready = phase == Coroutine.Wait.NextFrame && co.lastStepFrame != Time.frameCount;
                        break;
                    case Coroutine.Wait.Seconds:
                        ready = phase == Coroutine.Wait.NextFrame && co.lastStepFrame != Time.frameCount && Time.time >= co.resumeAt;
                        break;
                    case Coroutine.Wait.OtherCoroutine:
                        ready = phase == Coroutine.Wait.NextFrame && co.waitingFor.finished;
                        break;
                    case Coroutine.Wait.Operation:
                        ready = phase == Coroutine.Wait.NextFrame && co.lastStepFrame != Time.frameCount && co.operation.isDone;
                        break;
                    default:
                        ready = false;
                        break;
                }
                if (!ready) continue;
                co.waitingFor = null;
                co.operation = null;
                Advance(co);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine, Coroutine handle, string methodName)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (!ReferenceEquals(co.owner, owner)) continue;
                if ((routine != null && ReferenceEquals(co.routine, routine))
                    || (handle != null && ReferenceEquals(co, handle))
                    || (methodName != null && co.methodName == methodName))
                    Finish(co);
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            if (coroutines.Count == 0) return;
            foreach (Coroutine co in coroutines.ToArray())
                if (ReferenceEquals(co.owner, owner)) Finish(co);
        }

        // ------------------------------------------------------------------ Invoke

        internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat)
        {
            InvokeEntry e = new InvokeEntry();
            e.target = target;
            e.method = method;
            e.due = Time.time + delay;
            e.repeat = repeat;
            invokes.Add(e);
        }

        internal static void CancelInvokes(MonoBehaviour target, string method)
        {
            invokes.RemoveAll(e => ReferenceEquals(e.target, target) && (method == null || e.method == method));
        }

        static void RunInvokes()
        {
            if (invokes.Count == 0) return;
            foreach (InvokeEntry e in invokes.ToArray())
            {
                if (e.due > Time.time || !invokes.Contains(e)) continue;
                if (e.repeat > 0f) e.due += e.repeat; else invokes.Remove(e);
                if (e.target.isDestroyed) { invokes.Remove(e); continue; }
                MethodInfo m = FindMethod(e.target.GetType(), e.method, 0);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.method + " couldn't be called.");
                    continue;
                }
                try { m.Invoke(e.target, null); }
                catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            }
        }

        // ------------------------------------------------------------------ operations

        static void PollOperations()
        {
            if (operations.Count == 0) return;
            foreach (AsyncOperation op in operations.ToArray())
            {
                bool done;
                try { done = op.isDone; }
                catch (Exception e) { Debug.LogException(e); done = true; }
                if (done) operations.Remove(op);
            }
        }

        // ------------------------------------------------------------------ placeholders (see Placeholders)

        /// <summary>
        /// Fills, a few levels deep, the null serialized fields of engine-object types (GameObject, Transform,
        /// components, Sprite, ...) of a component with blank placeholders, as a scene or prefab would have
        /// supplied them. For the root behaviours of a scene that is not written.
        /// </summary>
        public static void FillPlaceholders(Component target)
        {
            Placeholders.Fill(target, Placeholders.Depth);
        }

        /// <summary>
        /// As FillPlaceholders, for a component whose engine-object fields reference prefabs (a prefab table):
        /// each gets a blank prefab, outside the scene, not a scene object. Returns the component prefabs made.
        /// </summary>
        public static List<Component> FillPrefabPlaceholders(Component target)
        {
            return Placeholders.Fill(target, Placeholders.Depth, true);
        }

        /// <summary>
        /// The items of prefabs' arrays that the game's code does not read at fixed indices, as the start names them
        /// ("Type.field": one label an item, null for an item without one): a placeholder's empty array of that field
        /// gets a blank for each item, showing its label.
        /// </summary>
        public static Dictionary<string, string[]> PrefabItems { get; set; }

        /// <summary>Makes the named scene the active, loaded one at once (the player's first scene) and raises
        /// SceneManager.sceneLoaded.</summary>
        public static void BeginScene(string sceneName)
        {
            UnityEngine.SceneManagement.SceneManager.Begin(sceneName);
        }

        /// <summary>
        /// Creates what a scene would hold: a GameObject named after the type with the component on it, its
        /// serialized engine-object fields filled with placeholders before Awake runs.
        /// </summary>
        public static Component CreateSceneObject(Type componentType)
        {
            return Placeholders.NewObjectWith(componentType, componentType.Name, null, false, Placeholders.Depth);
        }

        /// <summary>A blank prefab outside the scene holding the component, its serialized engine-object fields filled
        /// with placeholders as the prefab's would be (for a prefab table that is no set of typed fields).</summary>
        public static Component CreatePrefab(Type componentType, string name)
        {
            return Placeholders.NewObjectWith(componentType, name, null, true, Placeholders.Depth);
        }

        /// <summary>
        /// Adds to a prefab (a blank one outside the scene) a part it holds besides its own component: a child object
        /// named after the type holding the component, its serialized engine-object fields filled with placeholders as
        /// the prefab's would be (or, given one, on an object of the prefab: a part's). It comes alive with the prefab's
        /// instances (Instantiate clones it with them).
        /// </summary>
        public static Component AddPrefabPart(GameObject prefab, Type componentType, GameObject on = null)
        {
            return Placeholders.PartOf(prefab, componentType, on);
        }

        /// <summary>
        /// Adds a component to an existing GameObject as a scene would have it: its serialized engine-object fields
        /// filled with placeholders before Awake/OnEnable run.
        /// </summary>
        public static Component AddSceneComponent(GameObject target, Type componentType)
        {
            Component c = target.AddComponentDeferred(componentType);
            if (ReferenceEquals(c, null)) return null;
            Placeholders.Fill(c, Placeholders.Depth);
            ActivateTree(target);
            return c;
        }
    }
}
