/*
 * Binds one notification to a UI row. Initialize stores it, queues unread notifications with the
 * watcher, then populates the headline and read marker. Clicks mark the notification read through
 * the injected manager, which hides the red dot; stale rows are also greyed.
 */
using System.Linq;
using BridaNor.Application;
using UnityEngine;
using UnityEngine.UI;

public abstract class NotificationContent<T> : NotificationContent where T : NotificationBase
{
	private const int InlineTimestampFontSize = 20;


	public NotificationBase<T> Notification { get; private set; }

	public GameObject RedDot;
	public Text Headline;

	public void Initialize(NotificationBase<T> notification)
	{
		Notification = notification;

            // Notifications does not always contain "read" session to save bandwidth
            // If not it means it's not read
		if (!notification.Read.HasValue)
		{
			NotificationsWatcher.QueueForOnReadEvent(notification);
		}

		Populate();
	}

	protected virtual void Populate()
	{
		Headline.text = GetHeadline();

		if (Notification.Read.HasValue)
		{
			// Any Read value counts as read here, whatever it holds.
			ShowAsRead();
		}
	}

	protected virtual string GetHeadline()
	{
		if (string.IsNullOrEmpty(Notification.Data.Headline))
		{
			Debug.LogError("Notification with empty headline");
			return string.Empty;
		}

		// Example: "Title\nLine A\n\nLine B" splits into three parts, giving "Title" + timestamp +
		// "\nLine A\nLine B"; empty lines are dropped.
		var parts = Notification.Data.Headline.Split(new[] { "\n" }, System.StringSplitOptions.RemoveEmptyEntries);

		if (parts.Length <= 1)
		{
			// With a single part the original text is kept, so "Title\n" yields "Title\n" followed
			// by the timestamp.
			return Notification.Data.Headline + GetFormattedTimestamp();
		}

		return parts[0] + GetFormattedTimestamp() + "\n" + string.Join("\n", parts.Skip(1).ToArray());
	}

	protected string GetFormattedTimestamp()
	{
		return string.Format("   <size={0}>{1}</size>", InlineTimestampFontSize, Notification.Created.HumanizeUTC());
	}

	public virtual void OnClick()
	{
		MarkAsRead();
		NotificationsWatcher.SendOnClickedEvent(Notification);

		SimpleMenuPage<NotificationMenuPage>.Hide();
	}

	/// <summary>
	/// Passing false does nothing: the row is neither marked read nor greyed.
	/// </summary>
	protected void MarkAsStale(bool mark = true)
	{
		if (mark)
		{
			MarkAsRead();

			ShowAsStale();
		}
	}

	protected void MarkAsRead()
	{
		NotificationsManager.MarkAsRead(Notification);
		ShowAsRead();
	}

	protected virtual void ShowAsRead()
	{
		RedDot.SetActive(false);
	}

	protected virtual void ShowAsStale()
	{
		Headline.color = ConstantColors.Grey6;
	}
}
