/*
 * Shows a challenge notification. Its action button appears only when an instrument is set, and it
 * hides the notification page and opens the challenge details. An instrument icon shows for any
 * set instrument except Sing.
 */
using BridaNor.Navigation.ViewChanges;
using BridaNor.Persistence.SONG_DB;
using BridaNor.Session;
using BridaNor.UI.MainMenu;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class PlayChallengeNotificationContent : NotificationContentWithAction<PlayChallengeNotification>
{
	public Image InstrumentIcon;
	public Sprite[] Icons;
	
	protected override void Populate()
	{
		base.Populate();

		ActionButton.gameObject.SetActive(Notification.Data.Instrument != Instrument.None);

		if (Notification.Data.Instrument != Instrument.None && Notification.Data.Instrument != Instrument.Sing)
		{
			// Icons is indexed by the instrument's enum value minus one, so entry 0 belongs to
			// value 1.
			InstrumentIcon.sprite = Icons[(int)Notification.Data.Instrument - 1];
		}
		else
		{
			InstrumentIcon.gameObject.SetActive(false);
		}
	}

	protected override void ReactToButtonClick()
	{
		SimpleMenuPage<NotificationMenuPage>.Hide();
		NavigateTo.Follow<ChallengeDetails>(Notification.Data.ChallengeId);
	}
}
