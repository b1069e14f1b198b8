// Stand-in for UnityEngine.AndroidJavaObject (the Unity engine's bridge to a Java object on Android): this is not
// Android, so no Java object exists; it keeps its class name and every call answers the type's default value.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { ClassName = className; }

        internal string ClassName { get; private set; }

        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return default(T); }
        public void CallStatic(string methodName, params object[] args) { }
        public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
        public T GetStatic<T>(string fieldName) { return default(T); }

        public void Dispose() { }
    }
}
