/*
 * Wraps the feed service's notification handler as a counter: reads its count on demand and
 * forwards each handler value change as a count-change event.
 */
using System;

public class FeedNotificationCounter : NotificationCounter
{
	private NotificationsManager feedService;

	public FeedNotificationCounter(Action action, NotificationsManager feedService)
	{
		Action = action;

		this.feedService = feedService;
		this.feedService.NotificationHandler.BindOnValueChangeCallback(RaiseNotificationCountChanged);
	}

	public override bool ShouldShow
	{
		get
		{
			// Always hidden, whatever the count is.
			return false;
		}
	}

	public Action Action { get; private set; }

	public override int GetNotificationCount()
	{
		return feedService.NotificationHandler.NotificationCount;
	}
}
