/*
 * Swaps a hand sprite to match the color-blindness option and mirrors it for left-handed mode.
 * Both settings are checked each time the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class HandImageChanger : MonoBehaviour
{
    public Image HandImage;

    //Color blindness
    public Sprite DefaultHand;
    public Sprite ProtanopiaHand;
    public Sprite DeuteranopiaHand;
    public Sprite TritanopiaHand;

    /// <summary>
    /// Settings applied on the last enable. A setting is reapplied only when the current option
    /// differs from these.
    /// </summary>
    private OptionsManager.ColorBlindnessType prevColorBlindness;
    private bool prevLeftHandedMode;

    private void OnEnable()
    {
        if (OptionsManager.ColorBlindnessMode != prevColorBlindness)
        {
            HandImage.sprite = SelectHand();
            prevColorBlindness = OptionsManager.ColorBlindnessMode;
        }
        // Mirroring turns the image 180 degrees about Y. On Drums nothing changes and
        // prevLeftHandedMode is not updated, so the check repeats on the next enable.
        if ((OptionsManager.LeftHandedMode.Value != prevLeftHandedMode) &&
            (InstrumentSettings.LegacyCurrentInstrument != Instrument.Drums))
        {
            HandImage.rectTransform.localEulerAngles = (OptionsManager.LeftHandedMode.Value) ?
                new Vector3(0, 180, 0) :
                Vector3.zero;
            prevLeftHandedMode = OptionsManager.LeftHandedMode.Value;
        }
    }

    private Sprite SelectHand()
    {
        switch (OptionsManager.ColorBlindnessMode)
        {
            case OptionsManager.ColorBlindnessType.Off:
                return DefaultHand;
            case OptionsManager.ColorBlindnessType.Protanopia:
                return ProtanopiaHand;
            case OptionsManager.ColorBlindnessType.Deuteranopia:
                return DeuteranopiaHand;
            case OptionsManager.ColorBlindnessType.Tritanopia:
                return TritanopiaHand;
            default:
                return DefaultHand;
        }
    }
}
