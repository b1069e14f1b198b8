/*
 * Fills an onboarding task panel with its description and fades its content in. The play button is
 * enabled when the task is unlocked or development mode is on.
 */
using UnityEngine;
using UnityEngine.UI;

public class OnboardingTaskUI : TaskUI
{
    public Image GuitarIcon;
    public Image UkuleleIcon;
    public Image BassIcon;
    public Image PianoIcon;
    public Fader Content;

    protected override void Populate(bool alwaysRefresh)
    {
        base.Populate(alwaysRefresh);
        
        Description.text = Task.Description;

        Content.Show();
        
        bool isPlayButtonEnabled = !Task.IsLocked || Options.DevelopmentMode;
        EnablePlayButton(isPlayButtonEnabled);

        // At most one icon shows; an instrument other than these four, such as singing, leaves all
        // four hidden.
        GuitarIcon.gameObject.SetActive(ProfileManager.CurrentInstrument == Instrument.Guitar);
        UkuleleIcon.gameObject.SetActive(ProfileManager.CurrentInstrument == Instrument.Ukulele);
        BassIcon.gameObject.SetActive(ProfileManager.CurrentInstrument == Instrument.Bass);
        PianoIcon.gameObject.SetActive(ProfileManager.CurrentInstrument == Instrument.Piano);
    }
}
