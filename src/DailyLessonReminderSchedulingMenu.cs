/*
 * Lets the user choose when to be reminded of the next lesson. A choice turns on the reminder
 * preference through a notification request. If that request succeeds, a reminder is scheduled.
 * Lesson opening is then finished whatever the outcome.
 */
using System;
using System.Collections.Generic;
using BririZa.Data;
using BririZa.Notifications;
using UniRx;

public class DailyLessonReminderSchedulingMenu : DailyLessonChoiceMenu<Option, DLChoiceButton>
{
	public override void Initialize()
	{
		var options = GetSchedulingOptions();

		// With the summary screen feature on, the prompt names the current instrument in lower
		// case and adds a second line.
		if (FeatureToggles.Active.DLSummaryScreen.Value)
		{
			Initialize(options, $"Regular practice is key to mastering the {ProfileManager.CurrentInstrument.DisplayString().ToLower()}.", "Learn better by building a habit. Get a reminder for your next personalized lesson:");
		}
		else
		{
			Initialize(options, "When should we remind you about your next personalized lesson?");
		}
	}

	protected override void OnOptionClicked(Option option)
	{
		// Option values are day counts: 0, 1, or null for the five-minute entry offered only in
		// development mode.
		var daysUntilReminder = (int?)option.Value;

		var dlReminderSetting = NotificationRequests.SetBool(PersistentPreferences.DailyLessonReminder, NotificationFilter.Any, true);
		dlReminderSetting.Subscribe(success =>
		{
			if (success)
			{
				// Day-based reminders count from the next lesson time, while the debug one counts
				// from now; option 1, for example, schedules one day after NextLessonUTC.
				var sinceDate = daysUntilReminder.HasValue ? DailyLessonManager.NextLessonUTC : DateTime.UtcNow;
				NotificationManager.ScheduleLessonReminderNotification(GetTimeUntilReminder(daysUntilReminder), sinceDate);
			}

			// Runs after both success and failure, but only once the request emits a result.
			DailyLessonManager.FinishOpening();
		});
	}

	private static List<Option> GetSchedulingOptions()
	{
		var options = new List<Option>();
		options.Add(new Option(0, "Tomorrow"));
		options.Add(new Option(1, "In two days"));
		if (Preferences.DevelopmentMode)
		{
			options.Add(new Option(null, "In 5 minutes (debug)"));
		}

		return options;
	}

	private static TimeSpan GetTimeUntilReminder(int? daysUntilReminder)
	{
		// A null value gives 5 minutes; otherwise it gives whole days.
		return daysUntilReminder.HasValue ? TimeSpan.FromDays(daysUntilReminder.Value) : TimeSpan.FromMinutes(5);
	}
}
