/*
 * Tints the Note image with the high-band color whenever enabled.
 */
using UnityEngine.UI;

public class FingerColorsPopupColorChanger : UnityEngine.MonoBehaviour
{
    public Image Note;

    void OnEnable()
    {
        Note.color = ColorHandler.BandColor( EnhancedWidgets.Band.High );
    }
}
