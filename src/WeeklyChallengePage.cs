/// <summary>
/// The weekly challenge page's link to the notifications: NotificationsManager sets itself here
/// when it is made, as it does for the other pages that take notifications.
/// </summary>
public static class WeeklyChallengePage
{
	public static NotificationsManager notificationsManager;
}
