/*
 * Adds an on/off pair of buttons, of which only the one matching the current state is shown.
 * Toggling marks the row read, and a stale row hides both buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class NotificationItemWithToggle<T> : NotificationItem<T> where T : BasicNotificationData
{
    public Button ToggleButtonOn;
    public Button ToggleButtonOff;

    private void Awake()
    {
        // Rows start in the off state, showing only ToggleButtonOff.
        ToggleButtons(false);
    }

    public virtual void OnToggle(bool isOn)
    {
        MarkAsRead();
        ToggleButtons(isOn);
    }

    protected void ToggleButtons(bool isOn)
    {
        ToggleButtonOn.gameObject.SetActive(isOn);
        ToggleButtonOff.gameObject.SetActive(!isOn);
    }

    protected override void ShowAsStale()
    {
        base.ShowAsStale();
        ToggleButtonOn.gameObject.SetActive(false);
        ToggleButtonOff.gameObject.SetActive(false);
    }
}
