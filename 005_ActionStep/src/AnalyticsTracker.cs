using System.Collections;
using UnityEngine;

/// <summary>
/// Tracks the app's analytics events for the session. Initialize starts tracking (once, at app
/// start); events are recorded through the game's Analytics front with the two flags the callers
/// pass (part of the play session; restricted to the game's own analytics).
/// </summary>
public static class AnalyticsTracker
{
    public static bool Initialized { get; private set; }

    public static void Initialize()
    {
        if (Initialized)
        {
            return;
        }
        Initialized = true;
        Debug.Log("Analytics tracking started");
    }

    public static void TrackEvent(string eventName, IDictionary parameters, bool isPartOfSession = true, bool eventRestricted = false)
    {
        Analytics.TrackEvent(eventName, parameters, isPartOfSession, eventRestricted);
    }
}
