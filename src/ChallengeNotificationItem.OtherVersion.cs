/// <summary>
/// A challenge notification row whose action button starts the challenge.
/// </summary>
public class ChallengeNotificationItem<T> : NotificationItemWithAction<T> where T : ChallengeNotification {
    protected override void Populate() {
        base.Populate();
        // The button is shown only when the challenge names an instrument other than None.
        ActionButton.gameObject.SetActive(Notification.Data.Instrument != Instrument.None);
    }

    protected override void ReactToButtonClick() {
        SimpleMenuPage<NotificationMenuPage>.Hide();
        ActionFollower.Follow<StartChallengeSongAction>(Notification.Data.ChallengeId);
    }
}
