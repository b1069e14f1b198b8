// Part of the Unity engine stand-in's Object.Instantiate: clones a GameObject with its children and components
// (serialized fields copied, references inside the clone pointing into the clone), a component, a ScriptableObject
// or an asset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal sealed class ByReference : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
        }

        internal static readonly Assembly EngineAssembly = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        /// <summary>
        /// Plain serializable classes nested more than 7 levels deep are not copied in this stub,
        /// while Unity's serializer stops at 10 levels.
        /// </summary>
        const int MaxDepth = 7;

        internal static Object Clone(Object original, Type staticType, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            // A null or destroyed original gives a placeholder in this stub, while Unity's
            // Instantiate throws an ArgumentException.
            if (ReferenceEquals(original, null) || original.isDestroyed)
                return Placeholders.ForMissingPrefab(staticType, parent);

            GameObject go = original as GameObject;
            if (!ReferenceEquals(go, null))
                return CloneGameObject(go, parent, worldPositionStays, position, rotation, new Dictionary<object, object>(new ByReference()));

            Component component = original as Component;
            if (!ReferenceEquals(component, null))
            {
                Dictionary<object, object> map = new Dictionary<object, object>(new ByReference());
                CloneGameObject(component.gameObject, parent, worldPositionStays, position, rotation, map);
                return (Object)map[component];
            }

            ScriptableObject so = original as ScriptableObject;
            if (!ReferenceEquals(so, null))
            {
                ScriptableObject copy = ScriptableObject.CreateInstance(so.GetType());
                CopyFields(so, copy, new Dictionary<object, object>(new ByReference()), MaxDepth);
                copy.name = so.name + "(Clone)";
                return copy;
            }

            Object asset = original.ShallowClone();
            asset.name = original.name + "(Clone)";
            return asset;
        }

        static GameObject CloneGameObject(GameObject source, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation, Dictionary<object, object> map)
        {
            List<GameObject> built = new List<GameObject>();
            GameObject clone = BuildTree(source, map, built);
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
            {
                Component from = pair.Key as Component;
                if (from == null || from is Transform) continue;
                CopyFields(from, pair.Value, map, MaxDepth);
            }
            Placeholders.FillInstance(built);
            clone.name = source.name + "(Clone)";

            Transform ct = clone.transform;
            Transform st = source.transform;
            if (ReferenceEquals(parent, null) || worldPositionStays)
            {
                ct.position = st.position;
                ct.rotation = st.rotation;
                ct.localScale = st.lossyScale;
                if (!ReferenceEquals(parent, null)) ct.SetParent(parent, true);
            }
            else
            {
                ct.SetParent(parent, false);
            }
            if (position.HasValue) ct.position = position.Value;
            if (rotation.HasValue) ct.rotation = rotation.Value;

            foreach (GameObject g in built) g.notInScene = false;
            EngineLoop.ActivateTree(clone);
            return clone;
        }

        static GameObject BuildTree(GameObject source, Dictionary<object, object> map, List<GameObject> built)
        {
            GameObject clone = new GameObject(source.name, true, source.transform is RectTransform);
            built.Add(clone);
            clone.selfActive = source.selfActive;
            clone.placeholder = source.placeholder;
            clone.tag = source.tag;
            clone.layer = source.layer;
            map[source] = clone;
            map[source.transform] = clone.transform;
            clone.transform.CopyValuesFrom(source.transform);
            foreach (Component c in source.components)
            {
                if (c is Transform || c.isDestroyed) continue;
                Component copy = clone.CreateComponent(c.GetType());
                copy.placeholder = c.placeholder;
                Behaviour b = copy as Behaviour;
                if (b != null) b.isEnabled = ((Behaviour)c).isEnabled;
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childClone = BuildTree(child.owner, map, built);
                childClone.transform.parentTransform = clone.transform;
                clone.transform.children.Add(childClone.transform);
                childClone.transform.CopyValuesFrom(child);
            }
            return clone;
        }

        // ---- serialized fields ----

        internal static bool IsEngineType(Type t) { return t.Assembly == EngineAssembly; }

        static bool HasSerializeField(FieldInfo f)
        {
            foreach (object a in f.GetCustomAttributes(false))
                if (a.GetType().Name == "SerializeField") return true;
            return false;
        }

        /// <summary>The fields the engine would serialize: public or [SerializeField] ones of the game's types, all
        /// plain fields of the engine's own types (their state is native in the real engine).</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] fields;
            lock (fieldCache)
                if (fieldCache.TryGetValue(type, out fields)) return fields;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                    || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(GameObject))
                    break;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (IsEngineType(t) || f.IsPublic || HasSerializeField(f)) list.Add(f);
                }
            }
            fields = list.ToArray();
            lock (fieldCache) fieldCache[type] = fields;
            return fields;
        }

        internal static bool IsSerializableClass(Type t)
        {
            if (!t.IsClass || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t) || typeof(Object).IsAssignableFrom(t)) return false;
            if (t.Assembly == typeof(object).Assembly || (t.Namespace != null && t.Namespace.StartsWith("System"))) return false;
            return t.IsSerializable;
        }

        internal static object NewInstance(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return FormatterServices.GetUninitializedObject(t); }
        }

        internal static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                object copied;
                if (TryCopy(f.GetValue(from), map, depth, out copied)) f.SetValue(to, copied);
            }
        }

        static bool TryCopy(object value, Dictionary<object, object> map, int depth, out object result)
        {
            result = null;
            // A null value stays null in the copy here, while Unity's serializer gives an empty
            // string, an empty array or list, or a new default instance of a serializable class.
            if (value == null) return true;
            Object o = value as Object;
            if (!ReferenceEquals(o, null))
            {
                object mapped;
                result = map.TryGetValue(o, out mapped) ? mapped : o;
                return true;
            }
            Type t = value.GetType();
            // Any struct is copied whole here, including its private and [NonSerialized] fields,
            // while Unity copies only the serialized fields of a [Serializable] struct and leaves
            // other structs out.
            if (t.IsValueType || value is string) { result = value; return true; }
            if (depth <= 0) return false;
            if (t.IsArray && t.GetArrayRank() == 1)
            {
                Array source = (Array)value;
                Array copy = Array.CreateInstance(t.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    object element;
                    if (!TryCopy(source.GetValue(i), map, depth - 1, out element)) return false;
                    copy.SetValue(element, i);
                }
                result = copy;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList source = (IList)value;
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in source)
                {
                    object element;
                    if (!TryCopy(item, map, depth - 1, out element)) return false;
                    copy.Add(element);
                }
                result = copy;
                return true;
            }
            if (!IsSerializableClass(t)) return false;
            object instance = NewInstance(t);
            CopyFields(value, instance, map, depth - 1);
            result = instance;
            return true;
        }
    }
}
