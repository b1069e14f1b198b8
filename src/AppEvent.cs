using System.Collections.Generic;

/// <summary>
/// Counted app events, logged to analytics one event a type with its count.
/// </summary>
public static class AppEvent
{
    public static void LogEvent(Dictionary<AppEventType, int> counts)
    {
        foreach (KeyValuePair<AppEventType, int> entry in counts)
        {
            Analytics.LogEvent(entry.Key.ToString(), new Dictionary<string, object> { { "Count", entry.Value } });
        }
    }
}
