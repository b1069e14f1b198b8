/*
 * The action button navigates to the friends list page with the "following" argument.
 */
using BridaNor.Navigation.ViewChanges;

public class FollowingListNotificationContent : NotificationContentWithAction<NewFollowingNotification>
{
	protected override void ReactToButtonClick()
	{
		NavigateTo.Follow<FriendsListNavigationPage>("following");
	}
}
