/// <summary>
/// Base challenge row: the action button appears only when the data names an instrument, and
/// pressing it hides the notification page and deep-links to the challenge.
/// </summary>
public class ChallengeNotificationItem<T> : NotificationItemWithAction<T>
where T : ChallengeData
{
    protected override void Populate()
    {
        base.Populate();
        ActionButton.gameObject.SetActive(Notification.Data.Instrument != Instrument.None);
    }

    protected override void ReactToButtonClick()
    {
        SimpleMenuPage<NotificationMenuPage>.Hide();
        DeepLinkManager.Open(string.Format("challenge/{0}", Notification.Data.ChallengeId), DeepLinkSource.InternalNotification);
    }
}
