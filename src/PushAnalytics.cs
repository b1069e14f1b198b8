/*
 * Sends two push-notification events to the analytics tracker: a permission request with its
 * source and whether it was granted, and a scheduled free-lesson reminder with its time and the
 * current instrument.
 */
using System;
using System.Collections.Generic;

public static class PushAnalytics
{
    public static void OnPushPermissionAsked(PushPermissionSource source, bool granted)
    {
        AnalyticsTracker.TrackEvent("Push Permission Asked", new Dictionary<string, object>
        {
            { "Source", PushPermissionSourceExtensions.ToAnalyticsString(source) },
            { "Granted", granted }
        }, true, true);
    }

    public static void OnFreeLessonReminderScheduled(DateTime nextLessonUtc)
    {
        // ToString only formats and does not convert, and T and Z are copied as literal
        // characters, so the value is labelled UTC correctly only when the caller passes a UTC
        // time.
        AnalyticsTracker.TrackEvent("Free Lesson Reminder Scheduled", new Dictionary<string, object>
        {
            { "Next Lesson UTC", nextLessonUtc.ToString("yyyy-MM-ddTHH:mm:ssZ") },
            { "Instrument", InstrumentEx.ApiString(ProfileManager.CurrentInstrument) }
        }, true, true);
    }
}
