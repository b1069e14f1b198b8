// Stand-in for UnityEngine.Debug (the Unity engine's log): writes to the console (errors and exceptions to stderr).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object gate = new object();

        static void Write(string prefix, object message, bool error)
        {
            string text = prefix + (message == null ? "Null" : message.ToString());
            lock (gate)
            {
                if (error) Console.Error.WriteLine(text);
                else Console.WriteLine(text);
            }
        }

        public static void Log(object message) { Write("", message, false); }
        /// <summary>
        /// The context argument is dropped here and in the Warning and Error forms, while Unity
        /// uses it to link the console entry to that object.
        /// </summary>
        public static void Log(object message, Object context) { Write("", message, false); }
        public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args), false); }

        public static void LogWarning(object message) { Write("Warning: ", message, false); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message, false); }
        public static void LogWarningFormat(string format, params object[] args) { Write("Warning: ", string.Format(format, args), false); }

        public static void LogError(object message) { Write("Error: ", message, true); }
        public static void LogError(object message, Object context) { Write("Error: ", message, true); }
        public static void LogErrorFormat(string format, params object[] args) { Write("Error: ", string.Format(format, args), true); }

        public static void LogException(Exception exception) { Write("Exception: ", exception, true); }
    }
}
