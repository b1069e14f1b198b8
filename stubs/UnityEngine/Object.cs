// Stand-in for UnityEngine.Object (the Unity engine's base of every engine object): names, ==/!=/bool that treat a
// destroyed object as null, Instantiate (clones), Destroy (at the end of the frame), Find helpers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int nextInstanceId = 1;

        string objectName;
        int instanceId;
        internal bool isDestroyed;

        public Object()
        {
            instanceId = nextInstanceId++;
        }

        public string name
        {
            get { return GetObjectName(); }
            set { SetObjectName(value); }
        }

        internal virtual string GetObjectName() { return objectName ?? string.Empty; }
        internal virtual void SetObjectName(string value) { objectName = value; }

        public HideFlags hideFlags { get; set; }

        public override string ToString() { return isDestroyed ? "null" : name + " (" + GetType().FullName + ")"; }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (ReferenceEquals(o, null) && other != null) return false;
            return Same(this, o);
        }

        public override int GetHashCode() { return instanceId; }

        static bool IsAlive(Object o) { return !ReferenceEquals(o, null) && !o.isDestroyed; }

        static bool Same(Object a, Object b)
        {
            bool aNull = !IsAlive(a), bNull = !IsAlive(b);
            if (aNull && bNull) return true;
            if (aNull || bNull) return false;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object a, Object b) { return Same(a, b); }
        public static bool operator !=(Object a, Object b) { return !Same(a, b); }
        public static implicit operator bool(Object o) { return IsAlive(o); }

        // ---- Instantiate ----

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, null, null, false, null, null);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Cloner.Clone(original, null, parent, false, null, null);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Cloner.Clone(original, null, parent, instantiateInWorldSpace, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Clone(original, null, null, true, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Cloner.Clone(original, null, parent, true, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, typeof(T), null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, typeof(T), parent, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Cloner.Clone(original, typeof(T), parent, worldPositionStays, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, typeof(T), null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, typeof(T), parent, true, position, rotation);
        }

        // ---- Destroy ----

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            EngineLoop.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            // allowDestroyingAssets is ignored here, so an asset is destroyed like any other
            // object; Unity refuses to destroy assets unless that flag is true.
            if (!IsAlive(obj)) return;
            EngineLoop.DestroyNow(obj);
        }

        [Obsolete("use Object.Destroy")]
        public static void DestroyObject(Object obj) { Destroy(obj, 0f); }

        [Obsolete("use Object.Destroy")]
        public static void DestroyObject(Object obj, float t) { Destroy(obj, t); }

        internal Object ShallowClone()
        {
            Object copy = (Object)MemberwiseClone();
            copy.instanceId = nextInstanceId++;
            copy.isDestroyed = false;
            return copy;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (ReferenceEquals(go, null))
            {
                Component c = target as Component;
                if (!ReferenceEquals(c, null)) go = c.gameObject;
            }
            // A child object makes its root survive here; Unity instead logs that
            // DontDestroyOnLoad only works for root objects.
            if (IsAlive(go)) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        // ---- Find ----

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in EngineLoop.FindLiveObjects(type, false)) return o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (Object o in EngineLoop.FindLiveObjects(typeof(T), false)) found.Add((T)o);
            return found.ToArray();
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>(EngineLoop.FindLiveObjects(type, false));
            Array array = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) array.SetValue(found[i], i);
            return (Object[])array;
        }
    }
}
