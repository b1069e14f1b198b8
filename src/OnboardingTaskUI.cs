/*
 * Shows the onboarding task's panel. Populate fills in the description, enables play when the task
 * is unlocked or development mode is on, and shows only the icon that matches
 * ProfileManager.CurrentInstrument. Play shows the hard paywall when required and otherwise hands
 * off to OnboardingManager.Play.
 */
using UnityEngine;
using UnityEngine.UI;

public class OnboardingTaskUI : TaskUI {

    public Image GuitarIcon;
    public Image UkuleleIcon;
    public Image BassIcon;
    public Image PianoIcon;
	public Fader Content;
	public static bool VideoRatedInSession;

	protected override void Populate (bool showCompletionTransitionOnFirstCompletion) {
		base.Populate(showCompletionTransitionOnFirstCompletion);

		Description.text = Task.Description;
		Content.Show();

		// There is no type check here, so any unlocked task given to this panel is playable.
		bool taskAvailable = !Task.IsLocked || PrivarenSettings.DevelopmentMode;
		EnablePlayButton(taskAvailable);

        // Only the icon for the current instrument is shown. Piano uses the piano icon, and
        // other instruments show none.
        GuitarIcon.gameObject.SetActive(ProfileManager.CurrentInstrument == Instrument.Guitar);
        UkuleleIcon.gameObject.SetActive(ProfileManager.CurrentInstrument == Instrument.Ukulele);
        BassIcon.gameObject.SetActive(ProfileManager.CurrentInstrument == Instrument.Bass);
        PianoIcon.gameObject.SetActive(ProfileManager.CurrentInstrument == Instrument.Piano);

	}
	
	/// <summary>
	/// Play does not raise the play-started event. OnPlayClicked in TaskUI still logs the
	/// task-started analytics before calling it.
	/// </summary>
	protected override void Play() {
		if (HardPaywallMenuPage.ShouldBeShown()) {
			HardPaywallMenuPage.Show();
			return;
		}
		OnboardingManager.Play();
	}
}
