/*
 * Wraps a TextMesh lyric label tagged with its MIDI note, setting text, size and local position,
 * and measuring its rendered width from the font's glyph advances.
 */
using UnityEngine;

public class VoiceLyric : MonoBehaviour
{
    public TextMesh LyricText;
    public int MidiNote;

    public void SetText(string text)
    {
        LyricText.text = text;
    }

    public void SetCharacterSize(float size)
    {
        LyricText.characterSize = size;
    }

    public void SetPositionX(float x)
    {
        transform.SetLocalPositionX(x);   
    }

    public void SetPositionZ(float z)
    {
        transform.SetLocalPositionZ(z);
    }

    /// <summary>
    /// Adds the advance of each glyph the font reports at the label's size and style, then scales
    /// by characterSize × 0.1. E.g. advances totalling 50 at size 0.2 give 1.0. Glyphs the font
    /// does not report add nothing.
    /// </summary>
    public float GetWidth()
    {
        if (LyricText.text == string.Empty)
        {
            return 0;
        }

        float width = 0;
        float maxHeight = 0;

        foreach (char symbol in LyricText.text)
        {
            if (LyricText.font.GetCharacterInfo(symbol, out var info, LyricText.fontSize, LyricText.fontStyle))
            {
                width += info.advance;
            }

            maxHeight = Mathf.Max(info.glyphHeight, maxHeight);
        }

        return width * LyricText.characterSize * 0.1f;
    }
}
