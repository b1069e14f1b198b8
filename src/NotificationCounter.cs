/*
 * Base for actions that report a notification count and let subclasses signal count changes to
 * subscribers.
 */
using System;

public abstract class NotificationCounter : BaseAction
{
	public event Action NotificationCountChanged;

	public abstract int GetNotificationCount();

	protected void RaiseNotificationCountChanged()
	{
		if (NotificationCountChanged != null)
		{
			NotificationCountChanged();
		}
	}
}
