/*
 * On each enable, sets a UITexture's main texture to the hand picture for the current
 * color-blindness mode. It also mirrors the transform about Y for left-handed mode, except on
 * Drums.
 */
using UnityEngine;

public class HandImageChangerTexture : MonoBehaviour
{
    public UITexture HandImage;

    //Color blindness
    public Texture2D DefaultHand;
    public Texture2D ProtanopiaHand;
    public Texture2D DeuteranopiaHand;
    public Texture2D TritanopiaHand;

    /// <summary>
    /// Last applied settings. OnEnable compares against these, so settings that have not changed
    /// are skipped.
    /// </summary>
    private OptionsManager.ColorBlindnessType prevColorBlindness;
    private bool prevLeftHandedMode;

    private void OnEnable()
    {
        if (OptionsManager.ColorBlindnessMode != prevColorBlindness)
        {
            HandImage.mainTexture = SelectHand();
            prevColorBlindness = OptionsManager.ColorBlindnessMode;
        }
        if ((OptionsManager.LeftHandedMode.Value != prevLeftHandedMode) &&
            (InstrumentSettings.LegacyCurrentInstrument != Instrument.Drums))
        {
            HandImage.transform.localEulerAngles = (OptionsManager.LeftHandedMode.Value) ?
                new Vector3(0, 180, 0) :
                Vector3.zero;
            prevLeftHandedMode = OptionsManager.LeftHandedMode.Value;
        }
    }

    /// <summary>
    /// Any mode other than the three named types falls back to the default texture, just as Off
    /// does.
    /// </summary>
    private Texture2D SelectHand()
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
