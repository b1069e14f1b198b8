// Stand-in for UnityEngine.CharacterInfo (a glyph's metrics in the Unity engine's Font): keeps its values.
namespace UnityEngine
{
    public struct CharacterInfo
    {
        public int advance { get; set; }
        public int glyphHeight { get; set; }
    }
}
