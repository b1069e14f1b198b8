// Stand-in for UnityEngine.PlayerPrefs (the Unity engine's saved preferences): kept in PlayerPrefs.json in the
// Application data folder, written on every change.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly object gate = new object();
        static Dictionary<string, object> values;   // int, float or string

        /// <summary>
        /// Unity keeps preferences in a platform store, such as the registry on Windows or a plist
        /// file on macOS, not in a JSON file under the data folder.
        /// </summary>
        static string FilePath { get { return Path.Combine(Application.DataFolder, "PlayerPrefs.json"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                string path = FilePath;
                if (!File.Exists(path)) return values;
                try
                {
                    JObject root = JObject.Parse(File.ReadAllText(path));
                    foreach (KeyValuePair<string, JToken> pair in root)
                    {
                        JToken v = pair.Value;
                        if (v.Type == JTokenType.Integer) values[pair.Key] = (int)v;
                        else if (v.Type == JTokenType.Float) values[pair.Key] = (float)v;
                        else if (v.Type == JTokenType.String) values[pair.Key] = (string)v;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning("PlayerPrefs: can't read " + path + ": " + e.Message);
                }
                return values;
            }
        }

        static void Set(string key, object value)
        {
            lock (gate)
            {
                Values[key] = value;
                Write();
            }
        }

        static T Get<T>(string key, T defaultValue)
        {
            lock (gate)
            {
                object v;
                return Values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
            }
        }

        static void Write()
        {
            JObject root = new JObject();
            foreach (KeyValuePair<string, object> pair in Values)
            {
                if (pair.Value is float)
                {
                    // a whole float is still written with a fraction, so it reads back as a float
                    float f = (float)pair.Value;
                    root[pair.Key] = new JValue((double)f);
                }
                else root[pair.Key] = JToken.FromObject(pair.Value);
            }
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string temp = path + ".tmp";
            File.WriteAllText(temp, root.ToString(Formatting.Indented));
            if (File.Exists(path)) File.Delete(path);
            File.Move(temp, path);
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }

        public static void SetFloat(string key, float value) { Set(key, value); }
        public static float GetFloat(string key) { return Get(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }

        public static void SetString(string key, string value) { Set(key, value ?? string.Empty); }
        public static string GetString(string key) { return Get(key, string.Empty); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }

        public static bool HasKey(string key)
        {
            lock (gate) return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            lock (gate)
            {
                if (Values.Remove(key)) Write();
            }
        }

        public static void Save()
        {
            lock (gate)
            {
                if (values != null) Write();
            }
        }

        /// <summary>
        /// Not part of Unity's PlayerPrefs: forgets the loaded values so the next access reads the
        /// file again. Nothing unsaved is lost, since Set and DeleteKey already write the file.
        /// </summary>
        internal static void ResetCache()
        {
            lock (gate) values = null;
        }
    }
}
