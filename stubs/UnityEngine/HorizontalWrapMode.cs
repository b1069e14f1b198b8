// Stand-in for UnityEngine.HorizontalWrapMode (the Unity engine's text wrapping).
namespace UnityEngine
{
    public enum HorizontalWrapMode
    {
        Wrap,
        Overflow
    }
}
