/// <summary>
/// What happened to a lesson reminder, as ReminderTracker records it.
/// </summary>
public enum ReminderEvent
{
	ScheduledReminder,
}
