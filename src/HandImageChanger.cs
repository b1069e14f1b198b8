/*
 * Updates a hand image for the current color-blindness mode and handedness each time the object is
 * enabled. The last applied mode and handedness are cached, so the sprite and rotation change only
 * when a setting differs from the previous enable. Left-handed mode mirrors the image by rotating
 * it 180 degrees around the Y axis.
 */
using UnityEngine;
using UnityEngine.UI;

public class HandImageChanger : MonoBehaviour
{
    public Image HandImage;

    public Sprite DefaultHand;
    public Sprite ProtanopiaHand;
    public Sprite DeuteranopiaHand;
    public Sprite TritanopiaHand;

    /// <summary>
    /// These start at the enum default and false. On the first enable, if the settings equal those
    /// defaults, nothing changes and the image keeps its editor sprite and rotation.
    /// </summary>
    private PrivarenSettings.ColorBlindness prevColorBlindness;
    private bool prevLeftHandedMode;

    private void OnEnable()
    {
        if (PrivarenSettings.ColorBlindnessMode != prevColorBlindness)
        {
            HandImage.sprite = SelectHand();
            prevColorBlindness = PrivarenSettings.ColorBlindnessMode;
        }

        if (PrivarenSettings.leftHandMode != prevLeftHandedMode)
        {
            HandImage.rectTransform.localEulerAngles = PrivarenSettings.leftHandMode ? new Vector3(0f, 180f, 0f) : Vector3.zero;
            prevLeftHandedMode = PrivarenSettings.leftHandMode;
        }
    }

    private Sprite SelectHand()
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
