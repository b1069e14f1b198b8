// Stand-in for UnityEngine.Font (the Unity engine's font asset): no glyphs are rendered here; every character
// is reported with a fixed advance of 0.6 of the font size (a monospace estimate), so layout code gets numbers.
namespace UnityEngine
{
    public class Font : Object
    {
        public void RequestCharactersInTexture(string characters, int size) { }

        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
        {
            if (size <= 0) size = 14;
            info = new CharacterInfo { advance = Mathf.RoundToInt(size * 0.6f), glyphHeight = size };
            return true;
        }

        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size)
        {
            return GetCharacterInfo(ch, out info, size, FontStyle.Normal);
        }
    }
}
