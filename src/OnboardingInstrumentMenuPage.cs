/*
 * Instrument picker page: it stores the tapped instrument and lets the push prompt run. It then
 * tracks the choice and switches the profile instrument before moving to the next auth screen.
 */
using UniRx;
using UnityEngine;

public class OnboardingInstrumentMenuPage : SimpleMenuPage<OnboardingInstrumentMenuPage>
{
	private Instrument instrument;

	public void SetInstrument(InstrumentToggle instrumentToggle)
	{
		instrument = instrumentToggle.Value;
		// OnInstrumentSet runs on each emission of the prompt observable, using the instrument
		// stored just above.
		PushNotificationsManager.TryPromptPushNotifications(PushPermissionType.InstrumentReminder, PushPermissionSource.Any, false).Subscribe(delegate
		{
			OnInstrumentSet();
		});
	}

	private void OnInstrumentSet()
	{
		OnboardingAnalytics.TrackInstrumentSet(instrument);
		SingletonBehaviour<ProfileManager>.Instance.SwitchInstrument(instrument, delegate
		{
			AuthStartUpMenuPage.ShowNextAuthScreen();
		});
	}
}
