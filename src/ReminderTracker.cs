using UnityEngine;

/// <summary>
/// Keeps, per reminder event, how often it happened (NotificationScheduler records each daily lesson
/// reminder it schedules). The counts are kept in PlayerPrefs, so they survive restarts.
/// </summary>
public static class ReminderTracker
{
	private const string CountKey = "ReminderEvent_";

	public static void Record(ReminderEvent reminderEvent)
	{
		string key = CountKey + reminderEvent;
		PlayerPrefs.SetInt(key, PlayerPrefs.GetInt(key, 0) + 1);
	}
}
