/// <summary>
/// Where the device's own (native) notification callbacks reach the game: it holds the
/// NotificationsManager, which sets itself here when it is made.
/// </summary>
public static class NativeNotificationBridge
{
	public static NotificationsManager notificationsManager;
}
