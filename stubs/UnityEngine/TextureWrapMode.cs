// Stand-in for UnityEngine.TextureWrapMode (the Unity engine's texture wrapping).
namespace UnityEngine
{
    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }
}
