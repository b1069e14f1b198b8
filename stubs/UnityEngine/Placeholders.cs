// Part of the Unity engine stand-in: blank placeholders for the art and prefabs that are not here (engine scenes
// and prefabs are not written). A null prefab instantiated or a missing resource loaded becomes a blank GameObject
// holding the component asked for; the serialized engine-object fields of what a scene or prefab would have
// supplied get blank objects of their declared types, a few levels deep. Placeholder objects carry a RectTransform
// (a Transform that is also a UI rectangle), since the scenes and prefabs of this game are mostly UI.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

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
                if (!ReferenceEquals(parent, null)) go.transform.SetParent(parent, false);
                return go;
            }
            if (type == typeof(Transform) || type == typeof(RectTransform))
            {
                GameObject go = new GameObject("Placeholder", false, true);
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
            if (!ReferenceEquals(parent, null)) go.transform.SetParent(parent, false);
            Component c = go.AddComponentDeferred(type);
            // What a scene gives every scroll view (its own or one its component requires): the content it scrolls.
            foreach (UI.ScrollRect scroll in go.GetComponents<UI.ScrollRect>())
                if (ReferenceEquals(scroll.content, null)) scroll.content = (RectTransform)NewGameObject("Content", go.transform, asAsset).transform;
            if (!ReferenceEquals(c, null) && depth > 0) FillObject(c, go.transform, depth);
            if (!asAsset)
            {
                go.notInScene = false;
                EngineLoop.ActivateTree(go);
            }
            return c;
        }

        internal static GameObject NewGameObject(string name, Transform parent, bool asAsset)
        {
            GameObject go = new GameObject(name, true, true);
            if (!ReferenceEquals(parent, null)) go.transform.SetParent(parent, false);
            go.notInScene = asAsset;
            return go;
        }

        internal static List<Component> Fill(Component target, int depth, bool fieldsArePrefabs = false)
        {
            var made = new List<Component>();
            if (ReferenceEquals(target, null) || target.isDestroyed) return made;
            FillObject(target, target.transform, depth, fieldsArePrefabs, made);
            return made;
        }

        static void FillObject(object target, Transform owner, int depth, bool fieldsArePrefabs = false, List<Component> made = null)
        {
            if (Cloner.IsEngineType(target.GetType())) return;   // only the game's own fields
            foreach (FieldInfo f in Cloner.SerializedFields(target.GetType()))
            {
                Type ft = f.FieldType;
                object value = f.GetValue(target);
                if (typeof(Object).IsAssignableFrom(ft))
                {
                    if (value != null) continue;
                    Object blank = Blank(ft, f.Name, owner, depth - 1, fieldsArePrefabs);
                    if (!ReferenceEquals(blank, null)) f.SetValue(target, blank);
                    if (made != null && blank is Component) made.Add((Component)blank);
                    continue;
                }
                if (value == null)
                {
                    if (ft == typeof(string)) f.SetValue(target, string.Empty);
                    else if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(ft));
                    else if (depth > 0 && Cloner.IsSerializableClass(ft) && !Cloner.IsEngineType(ft))
                    {
                        object instance = Cloner.NewInstance(ft);
                        FillObject(instance, owner, depth - 1);
                        f.SetValue(target, instance);
                    }
                }
                else if (depth > 0 && !(value is string) && Cloner.IsSerializableClass(value.GetType()) && !Cloner.IsEngineType(value.GetType()))
                {
                    FillObject(value, owner, depth - 1);
                }
            }
        }

        /// <summary>A blank object of an engine-object type, or null where the type can't have one.</summary>
        internal static Object Blank(Type type, string name, Transform owner, int depth, bool prefab = false)
        {
            if (type.IsAbstract || type.IsInterface || type == typeof(Object)) return null;
            prefab = prefab || LooksLikePrefab(name);
            Transform parent = prefab ? null : owner;
            if (type == typeof(GameObject)) return NewGameObject(name, parent, prefab);
            if (type == typeof(Transform) || type == typeof(RectTransform)) return NewGameObject(name, parent, prefab).transform;
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour)) return null;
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
    }
}
