/*
 * Sends analytics events for lesson reminders and push-permission prompts. Each method builds a
 * two-entry string dictionary and makes one Analytics.LogEvent call, filed under "Game" for
 * reminders and under "Registration" for permission prompts.
 */
using System.Collections.Generic;

public static partial class NotificationAnalytics
{
	/// <summary>
	/// Called for every reminder type, including types that schedule nothing.
	/// </summary>
	public static void ReminderSent(PushPermissionContext notificationType, PushPermissionSource source)
	{
		Dictionary<string, string> eventData = new Dictionary<string, string>
		{
			{
				"Source",
				source.ToAnalyticsString()
			},
			{
				"Reminder Type",
				notificationType.ToAnalyticsString()
			}
		};
		Analytics.LogEvent("Lesson Reminder Sent", "Game", string.Empty, eventData, false, true);
	}

	public static void PushPermissionAsked(PushPermissionSource source, bool accessGranted)
	{
		// accessGranted.ToString() gives True or False.
		Dictionary<string, string> eventData = new Dictionary<string, string>
		{
			{
				"Source",
				source.ToAnalyticsString()
			},
			{
				"Access Granted",
				accessGranted.ToString()
			}
		};
		Analytics.LogEvent("Push Permission Asked", "Registration", string.Empty, eventData, false, true);
	}
}
