// Stand-in for UnityEngine.Resources (the Unity engine's built-in assets): Load reads from
// "<Application data folder>/Resources" (text files as TextAsset, images as Texture2D); what is missing there
// is a blank placeholder of the type asked for (a GameObject holding the component asked for).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance ?? typeof(Object);
            string key = type.FullName + "|" + path;
            Object found;
            if (cache.TryGetValue(key, out found) && found) return found;
            found = FromFile(path, type) ?? Placeholder(path, type);
            if (!ReferenceEquals(found, null)) cache[key] = found;
            return found;
        }

        static string FindFile(string path)
        {
            string root = Path.Combine(Application.DataFolder, "Resources");
            string full = Path.Combine(root, path.Replace('/', Path.DirectorySeparatorChar));
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string name = Path.GetFileName(full);
            foreach (string file in Directory.GetFiles(dir))
                if (Path.GetFileNameWithoutExtension(file) == name) return file;
            return null;
        }

        static Object FromFile(string path, Type type)
        {
            string file = FindFile(path);
            if (file == null) return null;
            string ext = Path.GetExtension(file).ToLowerInvariant();
            bool image = Array.IndexOf(imageExtensions, ext) >= 0;
            Object asset = null;
            if (image && type.IsAssignableFrom(typeof(Texture2D)))
            {
                Texture2D texture = new Texture2D(2, 2);
                texture.LoadImage(File.ReadAllBytes(file));
                asset = texture;
            }
            else if (!image && type.IsAssignableFrom(typeof(TextAsset)))
            {
                asset = new TextAsset(File.ReadAllText(file));
            }
            if (!ReferenceEquals(asset, null)) asset.name = Path.GetFileNameWithoutExtension(file);
            return asset;
        }

        static Object Placeholder(string path, Type type)
        {
            string name = Path.GetFileName(path);
            if (type == typeof(Object) || type == typeof(GameObject))
                return Placeholders.NewGameObject(name, null, true);
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract) return null;
                return Placeholders.NewObjectWith(type, name, null, true, Placeholders.Depth);
            }
            return Placeholders.Blank(type, name, null, Placeholders.Depth);
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Unloads nothing and returns an already finished operation, and the cache keeps every
            // loaded asset; Unity frees assets that nothing references.
            return AsyncOperation.Done();
        }

        internal static void ResetCache() { cache.Clear(); }
    }
}
