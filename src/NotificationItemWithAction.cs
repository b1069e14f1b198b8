/*
 * Adds an action button: clicking marks the item read, sends the click event, and runs the
 * subclass's reaction. A stale item hides the button.
 */
using UnityEngine.UI;

public abstract class NotificationItemWithAction<T> : NotificationItemWithAvatar<T> where T : NewsData {
	public Button ActionButton;

	public void OnActionButtonClicked() {
		MarkAsRead();
		NotificationAnalytics.SendOnClickedEvent(Notification);
		ReactToButtonClick();
	}

	protected abstract void ReactToButtonClick();

	protected override void ShowAsStale() {
		base.ShowAsStale();
		ActionButton.gameObject.SetActive(false);
	}
}
