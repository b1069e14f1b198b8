/// <summary>
/// Shows a friend's level-up with their avatar; the button opens that user's profile.
/// </summary>
public class FriendLevelUpNotificationItem : NotificationItemWithAction<FriendLevelUpNotification> {
    protected override void Populate() {
        base.Populate();
        LoadAvatar(Notification.Data.LevelerUserId);
    }

    protected override void ReactToButtonClick() {
        PublicProfileAccessControl.TryShowUserProfile(Notification.Data.LevelerUserId, ProfileEntryPoint.InternalNotification);
    }
}
