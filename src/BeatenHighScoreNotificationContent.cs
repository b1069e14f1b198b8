/*
 * Shows a beaten-high-score notification with the beater's avatar; its action button navigates to
 * the song, either directly or through its challenge.
 */
using BridaNor.Navigation.ViewChanges;

public class BeatenHighScoreNotificationContent : NotificationContentWithAvatar<BeatenHighscoreNotification>
{
	protected override void Populate()
	{
		base.Populate();

		// The action button shows only when an instrument is set.
		ActionButton.gameObject.SetActive(Notification.Data.Instrument != Instrument.None);

		LoadAvatar(Notification.Data.BeaterUserId);
	}

	protected override void ReactToButtonClick()
	{
		// The page is hidden here because the action-button path, unlike OnClick, does not hide
		// it.
		SimpleMenuPage<NotificationMenuPage>.Hide();

		if (string.IsNullOrEmpty(Notification.Data.ChallengeId))
		{
			// play the beaten song
			NavigateTo.Follow<MiniGameListItem>(Notification.Data.SongId);
		}
		else
		{
			// play the beaten song as part of the challenge
			NavigateTo.Follow<ChallengeDetails>(Notification.Data.ChallengeId, Notification.Data.SongId);
		}
	}
}
