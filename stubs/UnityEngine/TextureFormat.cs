// Stand-in for UnityEngine.TextureFormat (the Unity engine's pixel formats): the formats the game names, with the engine's numbers.
namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }
}
