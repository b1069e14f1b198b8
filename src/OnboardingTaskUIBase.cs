/*
 * Fills an onboarding task card with its description and shows only the icon matching the current
 * legacy instrument. If that instrument is none of the four checked, every icon stays hidden.
 */
using UnityEngine.UI;

public class OnboardingTaskUIBase : TaskUI
{
    public Image GuitarIcon;
    public Image UkuleleIcon;
    public Image BassIcon;
    public Image PianoIcon;
    public Fader Content;

    protected override void Populate(bool force)
    {
        base.Populate(force);
        Description.text = Task.Description;

        Content.Show();

        GuitarIcon.gameObject.SetActive(UserSettingsController.LegacyCurrentInstrument == Instrument.Fingerboard);
        UkuleleIcon.gameObject.SetActive(UserSettingsController.LegacyCurrentInstrument == Instrument.UkeFingerChart);
        BassIcon.gameObject.SetActive(UserSettingsController.LegacyCurrentInstrument == Instrument.BassFingerboard);
        PianoIcon.gameObject.SetActive(UserSettingsController.LegacyCurrentInstrument == Instrument.Keyboard);
    }
}
