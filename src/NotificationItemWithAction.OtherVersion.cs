/*
 * Adds an action button to an avatar notification row. Pressing it marks the row read, sends the
 * clicked analytics event and then runs the subclass's reaction. A stale row hides the button.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class NotificationItemWithAction<T> : NotificationItemWithAvatar<T>
where T : BasicNotificationData
{
    public Button ActionButton;

    protected abstract void ReactToButtonClick();

    public void OnActionButtonClicked()
    {
        MarkAsRead();

        NotificationAnalytics.SendOnClickedEvent(Notification);

        ReactToButtonClick();
    }

    protected override void ShowAsStale()
    {
        base.ShowAsStale();
        ActionButton.gameObject.SetActive(false);
    }
}
