// Stand-in for UnityEngine.ScriptableObject (the Unity engine's data object that lives outside scenes):
// CreateInstance runs its Awake and OnEnable.
using System;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's ScriptableObject, this stub has no CreateInstance overload that takes a class
    /// name as a string.
    /// </summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type))
            {
                Debug.LogError("Instance of " + type + " couldn't be created because it is not a concrete ScriptableObject.");
                return null;
            }
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineLoop.Register(so);
            foreach (string message in new string[] { "Awake", "OnEnable" })
            {
                MethodInfo m = EngineLoop.FindMethod(type, message, 0);
                if (m == null) continue;
                try { m.Invoke(so, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
            return so;
        }
    }
}
