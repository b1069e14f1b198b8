// Stand-in for UnityEngine.WrapMode (the Unity engine's animation wrapping).
namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }
}
