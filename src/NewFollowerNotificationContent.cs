/*
 * Shows a new follower with their avatar; the action button tries to open the follower's public
 * profile and also passes their username and an internal-notification origin.
 */
using BridaNor.Navigation;
using BridaNor.UsersManagement;
using Utilities.Attributes;

public class NewFollowerNotificationContent : NotificationContentWithAvatar<NewFollowerNotification>
{
	protected override void Populate()
	{
		base.Populate();

		LoadAvatar(Notification.Data.FollowerUserId);
	}

	protected override void ReactToButtonClick()
	{
		PublicProfileAccessControl.TryShowUserProfile(Notification.Data.FollowerUserId, Origin.InternalNotification, Notification.Data.FollowerUsername);
	}
}
