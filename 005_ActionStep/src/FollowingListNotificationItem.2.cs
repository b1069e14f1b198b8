public class FollowingListNotificationItem : NotificationItemWithAction<FollowingListNotificationData>
{
    /// <summary>
    /// Navigates through the app's internal URL routing to the following list.
    /// </summary>
    protected override void ReactToButtonClick()
    {
        DSPApp.LoadURL("following", UrlLoadingContext.InternalNotification);
    }
}
