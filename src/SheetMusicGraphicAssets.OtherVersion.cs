/*
 * Holds inspector-assigned sheet-music fonts and sprites; GetNoteBlockSprite ignores duration and
 * returns one sprite.
 */
using UnityEngine;

public class SheetMusicGraphicAssets : MonoBehaviour
{
    public Font musicFont;

    public Font norfolkSpecialIIStd;

    public Font noteNameFont;

    public Sprite noteBlockSprite32;
    public Sprite edgeSmoothedLine;
    public Sprite tieSprite;

    public Sprite GetNoteBlockSprite(float duration)
    {
        return noteBlockSprite32;
    }
}
