using UniRx;

/// <summary>
/// The player's own push notification switch: each time the player turns push on or off, the new
/// value goes out on OnPushToggledByUser (NotificationScheduler offers the device settings when push
/// was turned on while the device has it off).
/// </summary>
public static class NotificationSettings
{
	private static readonly Subject<bool> pushToggledByUser = new Subject<bool>();

	public static UniRx.IObservable<bool> OnPushToggledByUser
	{
		get { return pushToggledByUser; }
	}

	public static void PushToggledByUser(bool enabled)
	{
		pushToggledByUser.OnNext(enabled);
	}
}
