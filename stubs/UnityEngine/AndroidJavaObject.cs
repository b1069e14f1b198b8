// Stand-in for UnityEngine.AndroidJavaObject (the Unity engine's bridge to a Java object on Android): this is not
// Android, so no Java object exists; it keeps its class name and every call answers the type's default value. Two
// exceptions: the game's own Android plugin that has a stand-in here (AdyenAndroid.AdyenWrapper) gets the calls made
// on its object, and UnityPlayer's currentActivity is an (empty) object, as the plugins are made in its context.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        readonly AdyenAndroid.AdyenWrapper adyenWrapper;

        public AndroidJavaObject(string className, params object[] args)
        {
            ClassName = className;
            if (className == AdyenAndroid.AdyenWrapper.JavaClass) adyenWrapper = new AdyenAndroid.AdyenWrapper(args);
        }

        internal string ClassName { get; private set; }

        public void Call(string methodName, params object[] args) { if (adyenWrapper != null) adyenWrapper.Call(methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return default(T); }
        public void CallStatic(string methodName, params object[] args) { }
        public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
        public T GetStatic<T>(string fieldName)
        {
            if (ClassName == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity" && typeof(T) == typeof(AndroidJavaObject))
                return (T)(object)new AndroidJavaObject("android.app.Activity");
            return default(T);
        }

        public void Dispose() { }
    }
}
