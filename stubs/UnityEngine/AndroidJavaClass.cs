// Stand-in for UnityEngine.AndroidJavaClass (the Unity engine's bridge to a Java class on Android): this is not
// Android, so every static call answers the type's default value (see AndroidJavaObject).
namespace UnityEngine
{
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
