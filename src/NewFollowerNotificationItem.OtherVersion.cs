/// <summary>
/// Shows a new follower with their avatar; the button opens that follower's profile.
/// </summary>
public class NewFollowerNotificationItem : NotificationItemWithAction<NewFollowerNotification> {
    protected override void Populate() {
        base.Populate();
        LoadAvatar(Notification.Data.FollowerUserId);
    }

    protected override void ReactToButtonClick() {
        // The follower's username is passed along with the id.
        PublicProfileAccessControl.TryShowUserProfile(Notification.Data.FollowerUserId, 
                                                      ProfileEntryPoint.InternalNotification, 
                                                      Notification.Data.FollowerUsername);
    }
}
