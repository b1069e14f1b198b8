/*
 * Adds accept and refuse buttons; any choice marks the item stale and hides both buttons.
 */
using UnityEngine.UI;

public abstract class NotificationItemWithChoice<T> : NotificationItem<T>
	where T : NewsData {
    public Button AcceptButton;
    public Button RefuseButton;

    public virtual void OnChoiceMade(bool decision) {
        MarkAsStale();
    }

    protected override void ShowAsStale() {
        base.ShowAsStale();
        AcceptButton.gameObject.SetActive(false);
        RefuseButton.gameObject.SetActive(false);
    }
}
