/*
 * Sends daily lesson events to Analytics, each as a named event with one string property: the
 * lesson length in minutes, the lesson part's name, or the hours until a scheduled lesson. The
 * methods share no state and need no call order.
 */
using System;
using System.Collections.Generic;
public static class DailyLessonAnalytics
{
    public static void TrackLessonStarted(TimeSpan lengthOfLesson)
    {
        // TotalMinutes is a double formatted with the current culture, so a 90-second lesson sends
        // "1.5".
        Analytics.TrackEvent("Daily Lesson Started", data: new Dictionary<string, string>()
        {
            { "Duration", lengthOfLesson.TotalMinutes.ToString() }
        });
    }

    public static void TrackLessonFinished(TimeSpan lengthOfLesson)
    {
        Analytics.TrackEvent("Daily Lesson Finished", data: new Dictionary<string, string>()
        {
            { "Duration", lengthOfLesson.TotalMinutes.ToString() }
        });
    }

    public static void TrackDailyLessonPartStarted(DailyLessonPartName partName)
    {
        // Enum ToString sends the member name, such as "WarmUp".
        Analytics.TrackEvent("Daily Lesson Part Started", data: new Dictionary<string, string>()
        {
            { "Daily Lesson Part Name", partName.ToString() }
        });
    }

    public static void TrackDailyLessonPartFinished(DailyLessonPartName partName)
    {
        Analytics.TrackEvent("Daily Lesson Part Finished", data: new Dictionary<string, string>()
        {
            { "Daily Lesson Part Name", partName.ToString() }
        });
    }

    public static void TrackLessonScheduled(TimeSpan schedulingTimeFromNow)
    {
        // Fractional hours are kept, so 30 minutes from now sends "0.5".
        Analytics.TrackEvent("Daily Lesson Scheduled", data: new Dictionary<string, string>()
        {
            { "Daily Lesson Scheduled In Hours", schedulingTimeFromNow.TotalHours.ToString() }
        });
    }
}
