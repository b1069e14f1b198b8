/*
 * Binds a bottom-bar button to a BottomMenuPageButtonAction. Initialize sets the label, subscribes
 * to the action's notification count, and shows the current count at once. A click runs the
 * action, then its optional ShowCallback.
 */
using System;
using UnityEngine;

public class BottomMenuButton : MenuButtonBase<BottomMenuPageButtonAction>
{
    public NotificationCircle NotificationCircle;

    protected override void Initialize()
    {
        Text.text = ButtonAction.Text;
        // The subscription is removed in OnDestroy, so the action does not keep calling a
        // destroyed button.
        ButtonAction.NotificationCountChanged += RefreshNotifications;
        RefreshNotifications();
    }

    void OnDestroy()
    {
        ButtonAction.NotificationCountChanged -= RefreshNotifications;
    }

    protected override void FireCallback()
    {
        ButtonAction.Action();
        // ShowCallback is optional and is only invoked when set.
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
