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
        public string Category;
        public Dictionary<string, object> Attributes;
        public bool ToFirstOutlet;
        public bool ToSecondOutlet;
        public bool IsScreen;
    }

    static readonly List<LoggedEvent> loggedEvents = new List<LoggedEvent>();
    static readonly Dictionary<string, Dictionary<string, object>> userProperties = new Dictionary<string, Dictionary<string, object>>();

    public static IList<LoggedEvent> LoggedEvents
    {
        get { return loggedEvents.AsReadOnly(); }
    }

    public static void LogEvent(string eventName, Dictionary<string, object> attributes, bool toFirstOutlet, bool toSecondOutlet)
    {
        Record(new LoggedEvent { Name = eventName, Attributes = attributes, ToFirstOutlet = toFirstOutlet, ToSecondOutlet = toSecondOutlet });
    }

    /// <summary>An event filed under a category (e.g. "Registration", "Onboarding").</summary>
    public static void LogEvent(string eventName, string category, Dictionary<string, object> attributes, bool toFirstOutlet, bool toSecondOutlet)
    {
        Record(new LoggedEvent { Name = eventName, Category = category, Attributes = attributes, ToFirstOutlet = toFirstOutlet, ToSecondOutlet = toSecondOutlet });
    }

    /// <summary>Properties of the player (e.g. "Starting Instrument"), merged into what was set before.</summary>
    public static void SetUserProperties(string userId, IDictionary<string, object> properties)
    {
        Dictionary<string, object> current;
        if (!userProperties.TryGetValue(userId ?? string.Empty, out current))
        {
            current = new Dictionary<string, object>();
            userProperties[userId ?? string.Empty] = current;
        }

        foreach (var pair in properties)
        {
            current[pair.Key] = pair.Value;
        }

        Debug.Log("Analytics user " + userId + ": " + string.Join(", ", properties.Select(kv => kv.Key + ": " + kv.Value).ToArray()));
    }

    /// <summary>The properties set for a player so far (empty when none).</summary>
    public static IDictionary<string, object> GetUserProperties(string userId)
    {
        Dictionary<string, object> current;
        return userProperties.TryGetValue(userId ?? string.Empty, out current) ? current : new Dictionary<string, object>();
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
        Debug.Log((e.IsScreen ? "Analytics screen: " : "Analytics event: ") + e.Name + (e.Category == null ? string.Empty : " [" + e.Category + "]") + attributes);
    }
}
