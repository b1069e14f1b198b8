/*
 * Holds font and sprite references set on the component; GetNoteBlockSprite returns
 * noteBlockSprite32 whatever width is passed.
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
    public Sprite pianoFingerHelpCircle;

    public Sprite GetNoteBlockSprite(float width)
    {
        return noteBlockSprite32;
    }
}
