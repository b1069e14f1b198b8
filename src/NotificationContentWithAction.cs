/// <summary>
/// Adds an action button: a click marks the row read, reports the click, then runs the subclass
/// reaction without hiding the notification page. Stale rows hide the button.
/// </summary>
public abstract class NotificationContentWithAction<T> : NotificationContent<T> where T : NotificationBase
{
	public UnityEngine.UI.Button ActionButton;

	public void OnActionButtonClicked()
	{
		MarkAsRead();
		NotificationsWatcher.SendOnClickedEvent(Notification);

		ReactToButtonClick();
	}

	protected abstract void ReactToButtonClick();

	protected override void ShowAsStale()
	{
		base.ShowAsStale();
		ActionButton.gameObject.SetActive(false);
	}
}
