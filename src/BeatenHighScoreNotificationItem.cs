/// <summary>
/// Row for a beaten high score that shows the beater's avatar. Its action button hides the
/// notification page and deep-links to the song, inside its challenge when ChallengeId is not null.
/// </summary>
public class BeatenHighScoreNotificationItem : ChallengeNotificationItem<HighscoreBeatenData>
{
    protected override void Populate()
    {
        base.Populate();
        LoadAvatar(Notification.Data.BeaterUserId);
    }

    protected override void ReactToButtonClick()
    {
        SimpleMenuPage<NotificationMenuPage>.Hide();
        DeepLinkManager.Open(Notification.Data.ChallengeId != null ? string.Format("challenge/{0}/song/{1}", Notification.Data.ChallengeId, Notification.Data.SongId) : string.Format("song/{0}", Notification.Data.SongId), DeepLinkSource.InternalNotification);
    }
}
