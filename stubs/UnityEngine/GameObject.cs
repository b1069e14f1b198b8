// Stand-in for UnityEngine.GameObject (the Unity engine's scene object): holds components and a Transform,
// active state, name, tag; AddComponent/GetComponent(s)/InChildren/InParent; Find by name or tag.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static GameObject pendingOwner;

        internal readonly List<Component> components = new List<Component>();
        internal Transform transformComponent;
        internal bool selfActive = true;
        internal bool dontDestroyOnLoad;
        internal bool beingDestroyed;
        internal bool notInScene;       // a prefab/resource asset, or a clone still being built: no lifecycle
        internal bool placeholder;      // stands for a scene or prefab object whose art is missing (see Placeholders)
        internal readonly string sceneName = SceneManagement.SceneManager.SceneOfNewObjects;   // the scene it belongs to
        string gameObjectName;
        string gameObjectTag = "Untagged";

        public GameObject() : this("New Game Object", false, null) { }

        public GameObject(string name) : this(name, false, null) { }

        public GameObject(string name, params Type[] components) : this(name, false, components) { }

        internal GameObject(string name, bool asAsset, bool withRectTransform)
        {
            gameObjectName = name;
            notInScene = asAsset;
            transformComponent = (Transform)CreateComponent(withRectTransform ? typeof(RectTransform) : typeof(Transform));
            EngineLoop.Register(this);
        }

        internal GameObject(string name, bool asAsset, Type[] componentTypes)
        {
            gameObjectName = name;
            notInScene = asAsset;
            bool wantsRect = false;
            if (componentTypes != null)
                foreach (Type t in componentTypes) if (t == typeof(RectTransform)) wantsRect = true;
            transformComponent = (Transform)CreateComponent(wantsRect ? typeof(RectTransform) : typeof(Transform));
            EngineLoop.Register(this);
            if (componentTypes != null)
                foreach (Type t in componentTypes) AddComponent(t);
        }

        internal override string GetObjectName() { return gameObjectName ?? string.Empty; }
        internal override void SetObjectName(string value) { gameObjectName = value; }

        public Transform transform { get { return transformComponent; } }

        public GameObject gameObject { get { return this; } }

        public string tag
        {
            get { return gameObjectTag; }
            // Any string is stored here, even a tag the project never defined; Unity throws for a
            // tag that is not defined.
            set { gameObjectTag = value; }
        }

        /// <summary>
        /// Any int is kept here; Unity accepts only layers 0 to 31 and logs an error for any other
        /// value.
        /// </summary>
        public int layer { get; set; }

        public bool CompareTag(string tag) { return gameObjectTag == tag; }

        public bool activeSelf { get { return selfActive; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transformComponent; !ReferenceEquals(t, null); t = t.parentTransform)
                {
                    GameObject go = t.owner;
                    if (!go.selfActive || go.notInScene || go.isDestroyed) return false;
                }
                return true;
            }
        }

        // active along the parents, an asset (prefab) counting as active, as GetComponent(s)In… see it
        bool ActiveForSearch
        {
            get
            {
                for (Transform t = transformComponent; !ReferenceEquals(t, null); t = t.parentTransform)
                    if (!t.owner.selfActive || t.owner.isDestroyed) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (selfActive == value || isDestroyed) return;
            selfActive = value;
            if (value) EngineLoop.ActivateTree(this);
            else EngineLoop.DeactivateTree(this);
        }

        // ---- components ----

        internal Component CreateComponent(Type type)
        {
            GameObject previous = pendingOwner;
            pendingOwner = this;
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            finally
            {
                pendingOwner = previous;
            }
            c.owner = this;
            components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (!ReferenceEquals(mb, null)) EngineLoop.Register(mb);
            return c;
        }

        // Adds a component without running Awake/OnEnable (the caller runs EngineLoop.ActivateTree later).
        internal Component AddComponentDeferred(Type type)
        {
            if (type == null) throw new ArgumentNullException("type");
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
            {
                Debug.LogError("AddComponent: " + type + " is not a concrete component type");
                return null;
            }
            if (type == typeof(Transform)) return transformComponent;
            if (type == typeof(RectTransform))
            {
                if (!(transformComponent is RectTransform)) ReplaceTransformWithRect();
                return transformComponent;
            }
            foreach (object a in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                RequireComponent rc = (RequireComponent)a;
                foreach (Type required in new Type[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (required != null && ComponentAsIs(required) == null) AddComponentDeferred(required);
            }
            // [DisallowMultipleComponent] is not consulted here, so a second copy is always added;
            // Unity refuses to add it.
            return CreateComponent(type);
        }

        void ReplaceTransformWithRect()
        {
            Transform old = transformComponent;
            components.Remove(old);
            RectTransform rt = (RectTransform)CreateComponent(typeof(RectTransform));
            components.Remove(rt);
            components.Insert(0, rt);
            rt.TakeOver(old);
            transformComponent = rt;
            old.isDestroyed = true;
        }

        public Component AddComponent(Type componentType)
        {
            Component c = AddComponentDeferred(componentType);
            if (!ReferenceEquals(c, null)) EngineLoop.ActivateTree(this);
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        // On a placeholder, a component the game asks for and the object lacks is one its prefab held: a blank one.
        public Component GetComponent(Type type)
        {
            Component found = ComponentAsIs(type);
            return ReferenceEquals(found, null) && placeholder ? Placeholders.HeldComponent(this, type) : found;
        }

        // The engine's and the libraries' own lookups: only what the object holds.
        internal Component ComponentAsIs(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.isDestroyed) return c;
            return null;
        }

        internal T ComponentAsIs<T>() { return (T)(object)ComponentAsIs(typeof(T)); }

        // By type name, as Unity's GetComponent(string): the first live component whose class is named so.
        public Component GetComponent(string type)
        {
            foreach (Component c in components)
                if (c.GetType().Name == type && !c.isDestroyed) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T && !c.isDestroyed) return (T)(object)c;
            return placeholder ? (T)(object)Placeholders.HeldComponent(this, typeof(T)) : default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in components)
                if (c is T && !c.isDestroyed) results.Add((T)(object)c);
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> list = new List<Component>();
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.isDestroyed) list.Add(c);
            return list.ToArray();
        }

        IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !ActiveForSearch) yield break;
            yield return this;
            foreach (Transform child in transformComponent.children.ToArray())
                foreach (GameObject go in child.owner.SelfAndDescendants(includeInactive))
                    yield return go;
        }

        IEnumerable<GameObject> SelfAndAncestors(bool includeInactive)
        {
            for (Transform t = transformComponent; !ReferenceEquals(t, null); t = t.parentTransform)
                if (includeInactive || t.owner.ActiveForSearch) yield return t.owner;
        }

        static IEnumerable<Component> Matching(IEnumerable<GameObject> objects, Type type)
        {
            foreach (GameObject go in objects)
                foreach (Component c in go.components.ToArray())
                    if (type.IsInstanceOfType(c) && !c.isDestroyed) yield return c;
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        // On a placeholder, a component that neither it nor anything below holds is one its prefab held (as GetComponent).
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (Component c in Matching(SelfAndDescendants(includeInactive), typeof(T))) return (T)(object)c;
            return placeholder ? (T)(object)Placeholders.HeldComponentInChild(this, typeof(T)) : default(T);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (Component c in Matching(SelfAndDescendants(includeInactive), type)) return c;
            return placeholder ? Placeholders.HeldComponentInChild(this, type) : null;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            foreach (Component c in Matching(SelfAndDescendants(includeInactive), typeof(T))) results.Add((T)(object)c);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            return new List<Component>(Matching(SelfAndDescendants(includeInactive), type)).ToArray();
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            foreach (Component c in Matching(SelfAndAncestors(includeInactive), typeof(T))) return (T)(object)c;
            return default(T);
        }

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            foreach (Component c in Matching(SelfAndAncestors(includeInactive), type)) return c;
            return null;
        }

        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            foreach (Component c in Matching(SelfAndAncestors(includeInactive), typeof(T))) list.Add((T)(object)c);
            return list.ToArray();
        }

        // ---- finding ----

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            string[] parts = name.Split('/');
            bool fromRoot = name.StartsWith("/");
            foreach (GameObject go in EngineLoop.AllGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (parts.Length == 1)
                {
                    if (go.name == name) return go;
                    continue;
                }
                // a path: the last part names this object, the others its ancestors
                Transform t = go.transformComponent;
                bool ok = true;
                int i = parts.Length - 1;
                for (; i >= 0 && parts[i].Length > 0; i--)
                {
                    if (ReferenceEquals(t, null) || t.owner.name != parts[i]) { ok = false; break; }
                    t = t.parentTransform;
                }
                if (ok && (!fromRoot || ReferenceEquals(t, null))) return go;
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in EngineLoop.AllGameObjects())
                if (go.activeInHierarchy && go.gameObjectTag == tag) return go;
            return null;
        }
    }
}
