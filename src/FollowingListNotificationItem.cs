/// <summary>
/// Notification row whose action button opens the following deep link.
/// </summary>
public class FollowingListNotificationItem : NotificationItemWithAction<FollowingListData>
{
    protected override void ReactToButtonClick()
    {
        DeepLinkManager.Open("following", DeepLinkSource.InternalNotification);
    }
}
