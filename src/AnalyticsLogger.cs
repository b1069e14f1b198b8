using System.Collections.Generic;

/// <summary>
/// Logs the game's own named events with their attributes, handed on to AnalyticsService.
/// </summary>
public static class AnalyticsLogger
{
    public static void LogCustomEvent(string eventName, Dictionary<string, object> attributes)
    {
        AnalyticsService.LogEvent(eventName, attributes, true, true);
    }

    // A screen the player entered, logged as an event of the "Screen" category.
    public static void ScreenEnteredEvent(string screenName, Dictionary<string, string> attributes, bool isPartOfSession, bool eventRestricted)
    {
        Analytics.LogEvent(screenName, "Screen", string.Empty, attributes, isPartOfSession, eventRestricted);
    }
}
