// Stand-in for UnityEngine.TestTools.IPrebuildSetup (the Unity test runner's hook run before a test build).
namespace UnityEngine.TestTools
{
    public interface IPrebuildSetup
    {
        void Setup();
    }
}
