// Stand-in for UnityEngine.FontStyle (the Unity engine's font style).
namespace UnityEngine
{
    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }
}
