// Stand-in for UnityEngine.TransparencySortMode (the Unity engine's transparent sorting).
namespace UnityEngine
{
    public enum TransparencySortMode
    {
        Default,
        Perspective,
        Orthographic,
        CustomAxis
    }
}
