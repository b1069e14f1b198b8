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
}
