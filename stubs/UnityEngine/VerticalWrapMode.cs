// Stand-in for UnityEngine.VerticalWrapMode (the Unity engine's vertical text overflow).
namespace UnityEngine
{
    public enum VerticalWrapMode
    {
        Truncate,
        Overflow
    }
}
