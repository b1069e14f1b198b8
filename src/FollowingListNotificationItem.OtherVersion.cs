/// <summary>
/// Its action button follows the open-following-page action with a fixed argument.
/// </summary>
public class FollowingListNotificationItem : NotificationItemWithAction<ReEngagementNewActivityNotification> {
    protected override void ReactToButtonClick() {
        ActionFollower.Follow<OpenFollowingPageAction>("following");
    }
}
