// Stand-in for UnityEngine.AndroidJNI (the Unity engine's raw Java Native Interface on Android): this is not
// Android, so there is no Java VM: lookups find nothing (IntPtr.Zero), reads answer 0, attach/detach succeed doing nothing.
using System;

namespace UnityEngine
{
    public static class AndroidJNI
    {
        public static int AttachCurrentThread() { return 0; }
        public static int DetachCurrentThread() { return 0; }
        public static IntPtr FindClass(string name) { return IntPtr.Zero; }
        public static IntPtr GetStaticFieldID(IntPtr clazz, string name, string sig) { return IntPtr.Zero; }
        public static int GetStaticIntField(IntPtr clazz, IntPtr fieldID) { return 0; }
    }
}
