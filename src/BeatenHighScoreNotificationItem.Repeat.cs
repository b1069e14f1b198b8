/// <summary>
/// A row for a beaten high score that shows the beater's avatar and replays the song.
/// </summary>
public class BeatenHighScoreNotificationItem : ChallengeNotificationItem<BeatenHighScoreNotification> {
    protected override void Populate() {
        base.Populate();
        LoadAvatar(Notification.Data.BeaterUserId);
    }

    protected override void ReactToButtonClick() {
        SimpleMenuPage<NotificationMenuPage>.Hide();
        // With no challenge id, the song is simply played; otherwise the challenge is started with
        // that song.
        if (string.IsNullOrEmpty(Notification.Data.ChallengeId)) {
            ActionFollower.Follow<PlaySongAction>(Notification.Data.SongId);
        } else {
            ActionFollower.Follow<StartChallengeSongAction>(Notification.Data.ChallengeId, Notification.Data.SongId);
        }
    }
}
