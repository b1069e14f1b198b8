using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The game's one door for analytics events and screen views. Each event says which of the two
/// outlets it goes to (the two flags the callers pass); no analytics SDK is attached in this build,
/// so an event is written to the log and kept in LoggedEvents.
/// </summary>
public static class AnalyticsService
{
    public class LoggedEvent
    {
        public string Name;
        public Dictionary<string, object> Attributes;
        public bool ToFirstOutlet;
        public bool ToSecondOutlet;
        public bool IsScreen;
    }

    static readonly List<LoggedEvent> loggedEvents = new List<LoggedEvent>();

    public static IList<LoggedEvent> LoggedEvents
    {
        get { return loggedEvents.AsReadOnly(); }
    }

    public static void LogEvent(string eventName, Dictionary<string, object> attributes, bool toFirstOutlet, bool toSecondOutlet)
    {
        Record(new LoggedEvent { Name = eventName, Attributes = attributes, ToFirstOutlet = toFirstOutlet, ToSecondOutlet = toSecondOutlet });
    }

    public static void LogScreen(string screenName, Dictionary<string, object> attributes)
    {
        Record(new LoggedEvent { Name = screenName, Attributes = attributes, IsScreen = true });
    }

    static void Record(LoggedEvent e)
    {
        loggedEvents.Add(e);
        var attributes = e.Attributes == null ? string.Empty
            : " {" + string.Join(", ", e.Attributes.Select(kv => kv.Key + ": " + kv.Value).ToArray()) + "}";
        Debug.Log((e.IsScreen ? "Analytics screen: " : "Analytics event: ") + e.Name + attributes);
    }
}
