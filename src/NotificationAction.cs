/*
 * Base for actions that report a notification count; subclasses call OnNotificationCountChanged to
 * notify listeners.
 */
using System;

public abstract class NotificationAction : BaseAction
{
    public abstract int GetNotificationCount();

    public event Action NotificationCountChanged;

    protected void OnNotificationCountChanged()
    {
        NotificationCountChanged?.Invoke();
    }
}
