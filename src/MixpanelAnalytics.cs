using System.Collections.Generic;

/// <summary>
/// The game's product-analytics events, recorded through the game's analytics front (Analytics).
/// The two flags say whether the event belongs to the play session and whether it is restricted to
/// the game's own analytics; the front records every event alike.
/// </summary>
public static class MixpanelAnalytics
{
    public static void SendEvent(string eventName, string category, string label, Dictionary<string, string> properties,
        bool isPartOfSession, bool eventRestricted)
    {
        Analytics.CustomEvent(eventName, category, label, properties);
    }

    /// <summary>An event shared by several features, e.g. "Accessed" or "Read".</summary>
    public static void SendCommonEvent(string eventName, Dictionary<string, string> properties)
    {
        Analytics.SendEvent(eventName, properties);
    }
}
