/*
 * Shows a bottom-bar tab whose label and notification count come from its action. The count is
 * refreshed through the action's change event, which is subscribed in Initialize and removed on
 * destroy. A click calls OnLeftMenuPage, then ShowCallback if one is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class BottomMenuButton : MenuButtonBase<BottomMenuButtonAction>
{
    public NotificationCircle NotificationCircle;

    protected override void Initialize()
    {
        Text.text = ButtonAction.Text;
        ButtonAction.NotificationCountChanged += RefreshNotifications;
        RefreshNotifications();
    }

    private void OnDestroy()
    {
        ButtonAction.NotificationCountChanged -= RefreshNotifications;
    }

    protected override void FireCallback()
    {
        ButtonAction.OnLeftMenuPage();
        if (ButtonAction.ShowCallback != null)
        {
            ButtonAction.ShowCallback();
        }
    }

    private void RefreshNotifications()
    {
        NotificationCircle.Count = ButtonAction.GetNotificationCount();
    }
}
