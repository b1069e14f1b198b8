// Stand-in for UnityEngine.SleepTimeout (the Unity engine's screen sleep constants).
namespace UnityEngine
{
    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }
}
