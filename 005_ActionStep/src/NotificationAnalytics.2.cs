using System.Collections.Generic;

public static partial class NotificationAnalytics
{
	/// <summary>
	/// Called for every reminder type, including types that schedule nothing.
	/// </summary>
	public static void ReminderSent(NotificationType notificationType, NotificationSource source)
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>
		{
			{
				"Source",
				source.GetFancyName()
			},
			{
				"Reminder Type",
				notificationType.GetFancyName()
			}
		};
		AnalyticsTracker.TrackEvent("Lesson Reminder Sent", "Game", string.Empty, dictionary, false, true);
	}

	public static void PushPermissionAsked(NotificationSource source, bool accessGranted)
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>
		{
			{
				"Source",
				source.GetFancyName()
			},
			{
				"Access Granted",
				accessGranted.ToString()
			}
		};
		AnalyticsTracker.TrackEvent("Push Permission Asked", "Registration", string.Empty, dictionary, false, true);
	}
}
