/*
 * Offers timings for a reminder about the next guided lesson. When one is picked it asks for
 * notification permission. If permission is granted it passes a delay and a base time to the
 * callback stored by Initialize. Each option carries a nullable day count: 0 for "Tomorrow", 1 for
 * "In two days", and null for a five-minute option added only in development mode.
 */
using System;
using System.Collections.Generic;
using UniRx;

public class DailyLessonReminderSchedulingMenu : DailyLessonChoiceMenu<DailyLearningReminder, DLChoiceButton>
{
    private Action<TimeSpan, DateTime> reminderSetCallback;

    public void Initialize(DailyLessonState lessonState, Action<TimeSpan, DateTime> reminderSetCallback, Action learnMoreCallback, Instrument instrument)
    {
        this.reminderSetCallback = reminderSetCallback;
        List<DailyLearningReminder> schedulingOptions = GetSchedulingOptions();
        // The heading names the instrument by its display string in lower case.
        string heading = string.Format(
            "Regular practice is key to mastering the {0}.",
            instrument.DisplayString().ToLower()
        );
        string body = "Learn better by building a habit. Get a reminder for your next guided lesson:";
        Action learnMoreCallback1 = learnMoreCallback;
        Initialize(lessonState, schedulingOptions, heading, body, null, learnMoreCallback1);
    }

    protected override void OnOptionClicked(DailyLearningReminder option)
    {
        // The option value is cast to a nullable int; null marks the five-minute option.
        int? daysUntilReminder = (int?)option.Value;
        NotificationPermissions.Request(NotificationPermissionContext.DailyLessonReminder, NotificationPermissionMode.Any, true).Subscribe(granted =>
        {
            // The menu hides whether or not permission was granted; the callback runs only when it
            // was.
            Hide();

            if (granted)
            {
                // Day options pair their delay with NextLessonUTC, e.g. value 1 gives one day and
                // NextLessonUTC. The null option pairs five minutes with the current UTC time.
                DateTime time = daysUntilReminder.HasValue ? lessonState.NextLessonUTC : DateTime.UtcNow;
                reminderSetCallback(GetTimeUntilReminder(daysUntilReminder), time);
            }
        });
    }

    private static List<DailyLearningReminder> GetSchedulingOptions()
    {
        List<DailyLearningReminder> list = new List<DailyLearningReminder>();
        list.Add(new DailyLearningReminder(0, "Tomorrow"));
        list.Add(new DailyLearningReminder(1, "In two days"));
        if (DebugConsole.DevelopmentMode)
        {
            list.Add(new DailyLearningReminder(null, "In 5 minutes (debug)"));
        }

        return list;
    }

    private static TimeSpan GetTimeUntilReminder(int? daysUntilReminder)
    {
        // With a value, the delay is that many days; 0 gives a zero TimeSpan. With null, the delay
        // is five minutes.
        return daysUntilReminder.HasValue ? TimeSpan.FromDays(daysUntilReminder.Value) : TimeSpan.FromMinutes(5);
    }
}
