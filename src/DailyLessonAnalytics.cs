using System;
using System.Collections.Generic;

/// <summary>
/// Analytics related to the daily lesson.
/// </summary>
public static class DailyLessonAnalytics
{
    /// <summary>
    /// Logs that the daily lesson was opened.
    /// </summary>
    /// <param name="duration">The expected length of the daily lesson.</param>
    public static void LogDailyLessonStarted(TimeSpan duration)
    {
        // Minutes are truncated, so a length of 29.9 minutes is logged as 29.
        Analytics.LogEvent("Daily Lesson Started", new Dictionary<string, object>()
        {
            { "Duration", (int)duration.TotalMinutes }
        }, true, true);
    }

    /// <summary>
    /// Logs that the daily lesson has concluded.
    /// </summary>
    /// <param name="duration">The length of the play time for the daily lesson.</param>
    public static void LogDailyLessonFinished(TimeSpan duration)
    {
        Analytics.LogEvent("Daily Lesson Finished", new Dictionary<string, object>()
        {
            { "Duration", (int)duration.TotalMinutes }
        }, true, true);
    }

    /// <summary>
    /// Logs that the daily lesson part has commenced.
    /// </summary>
    /// <param name="partUid">The Id of the part locale.</param>
    public static void LogDailyLessonPartStarted(DailyLessonKey partUid)
    {
        Analytics.LogEvent("Daily Lesson Part Started", new Dictionary<string, object>()
        {
            { "Daily Lesson Part Name", partUid }
        }, true, true);
    }

    /// <summary>
    /// Logs that the daily lesson part has come to an end.
    /// </summary>
    /// <param name="partUid">The Id of the part locale.</param>
    public static void LogDailyLessonPartFinished(DailyLessonKey partUid)
    {
        Analytics.LogEvent("Daily Lesson Part Finished", new Dictionary<string, object>()
        {
            { "Daily Lesson Part Name", partUid }
        }, true, true);
    }

    /// <summary>
    /// Logs that the daily lesson was scheduled.
    /// </summary>
    /// <param name="delay">The grace period between play notifications.</param>
    /// <param name="scheduled">The utc moment in time for the next play notification.</param>
    /// <seealso cref="ProfileManager.CurrentInstrument"/>
    public static void LogDailyLessonScheduled(TimeSpan delay, DateTime scheduled)
    {
        // The trailing Z is literal text and no conversion happens, so scheduled must already be
        // UTC. The reminder is the play moment plus delay, and a 36.5-hour delay logs 36 hours.
        Analytics.LogEvent("Daily Lesson Scheduled", new Dictionary<string, object>()
        {
            { "Daily Lesson Scheduled In Hours", (int)delay.TotalHours },
            { "Next Play UTC", scheduled.ToString("yyyy-MM-ddTHH:mm:ssZ") },
            { "Next Reminder UTC", scheduled.Add(delay).ToString("yyyy-MM-ddTHH:mm:ssZ") },
            { "Instrument", ProfileManager.CurrentInstrument.ApiString() }
        }, true, true);
    }
}
