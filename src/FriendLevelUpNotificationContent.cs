/*
 * Shows a friend level-up with the leveling user's avatar; the action button tries to open that
 * user's public profile from an internal-notification origin.
 */
using BridaNor.Navigation;
using BridaNor.UsersManagement;
using Utilities.Attributes;

public class FriendLevelUpNotificationContent : NotificationContentWithAvatar<FriendLevelUpNotification>
{
	protected override void Populate()
	{
		base.Populate();

		LoadAvatar(Notification.Data.LevelerUserId);
	}

	protected override void ReactToButtonClick()
	{
		PublicProfileAccessControl.TryShowUserProfile(Notification.Data.LevelerUserId, Origin.InternalNotification);
	}
}
