/*
 * Hidden action that pairs a callback with a NotificationSource, forwarding its count and change
 * events.
 */
using System;

public class NotificationHandlerAction : NotificationAction
{
    private readonly NotificationSource notificationSource;

    public NotificationHandlerAction(Action action, NotificationSource notificationSource)
    {
        Action = action;
        this.notificationSource = notificationSource;
        // Subscribed once here, so every change on the source's handler is relayed through
        // NotificationCountChanged.
        this.notificationSource.NotificationHandler.NotificationCountChanged += OnNotificationCountChanged;
    }

    public override bool ShouldShow
    {
        get { return false; }
    }

    public Action Action { get; private set; }

    public override int GetNotificationCount()
    {
        return notificationSource.NotificationHandler.NotificationCount;
    }
}
