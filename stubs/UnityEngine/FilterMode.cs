// Stand-in for UnityEngine.FilterMode (the Unity engine's texture filtering).
namespace UnityEngine
{
    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }
}
