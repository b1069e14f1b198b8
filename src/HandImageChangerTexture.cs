/*
 * Same behaviour as the sprite-based hand changer, but for a UITexture. On each enable it swaps
 * mainTexture if the color-blindness mode has changed, and in left-handed mode it mirrors the
 * object around Y.
 */
using UnityEngine;

public class HandImageChangerTexture : MonoBehaviour
{
    public UITexture HandImage;

    public Texture2D DefaultHand;
    public Texture2D ProtanopiaHand;
    public Texture2D DeuteranopiaHand;
    public Texture2D TritanopiaHand;

    /// <summary>
    /// These start at the enum default and false, so on the first enable settings equal to those
    /// defaults leave the texture and rotation as set in the editor.
    /// </summary>
    private PrivarenSettings.ColorBlindness prevColorBlindness;
    private bool prevLeftHandedMode;

    private void OnEnable()
    {
        if (PrivarenSettings.ColorBlindnessMode != prevColorBlindness)
        {
            HandImage.mainTexture = SelectHand();
            prevColorBlindness = PrivarenSettings.ColorBlindnessMode;
        }

        if (PrivarenSettings.leftHandMode != prevLeftHandedMode)
        {
            HandImage.transform.localEulerAngles = PrivarenSettings.leftHandMode ? new Vector3(0f, 180f, 0f) : Vector3.zero;
            prevLeftHandedMode = PrivarenSettings.leftHandMode;
        }
    }

    private Texture2D SelectHand()
    {
        switch (PrivarenSettings.ColorBlindnessMode)
        {
            case PrivarenSettings.ColorBlindness.Off:
                return DefaultHand;
            case PrivarenSettings.ColorBlindness.Protanopia:
                return ProtanopiaHand;
            case PrivarenSettings.ColorBlindness.Deuteranopia:
                return DeuteranopiaHand;
            case PrivarenSettings.ColorBlindness.Tritanopia:
                return TritanopiaHand;
        }

        // Reached for any mode not listed above.
        return DefaultHand;
    }
}
