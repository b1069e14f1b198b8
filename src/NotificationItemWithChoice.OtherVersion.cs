/*
 * Adds accept and refuse buttons. Any choice marks the row read and stale, which greys the
 * headline and hides both buttons.
 */
using UnityEngine.UI;

public abstract class NotificationItemWithChoice<T> : NotificationItem<T>
where T : BasicNotificationData
{
    public Button AcceptButton;
    public Button RefuseButton;

    public virtual void OnChoiceMade(bool accepted)
    {
        MarkAsStale();
    }

    protected override void ShowAsStale()
    {
        base.ShowAsStale();
        AcceptButton.gameObject.SetActive(false);
        RefuseButton.gameObject.SetActive(false);
    }
}
