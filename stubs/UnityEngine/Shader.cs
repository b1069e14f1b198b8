// Stand-in for UnityEngine.Shader (the Unity engine's GPU program asset): no rendering here; it keeps its name
// and gives each material property name a stable id.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly List<string> s_Names = new List<string>();

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                int id;
                if (!s_Ids.TryGetValue(name, out id))
                {
                    id = s_Names.Count;
                    s_Ids[name] = id;
                    s_Names.Add(name);
                }
                return id;
            }
        }

        internal static string IdToName(int id)
        {
            lock (s_Ids) return id >= 0 && id < s_Names.Count ? s_Names[id] : null;
        }
    }
}
