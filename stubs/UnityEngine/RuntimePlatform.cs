// Stand-in for UnityEngine.RuntimePlatform (the Unity engine's platform names): the platforms the game names, with the engine's numbers.
namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }
}
