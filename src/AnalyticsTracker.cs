using System.Collections;
using System.Collections.Generic;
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

    /// <summary>The signed-in user's sign-up group, sent with the sign-up event.</summary>
    public static string Group { get; set; }

    /// <summary>The id of the signed-in user whose events are tracked, or null.</summary>
    public static string UserId { get; private set; }

    public static void SetUser(Profile profile)
    {
        UserId = profile == null ? null : profile.Id;
    }

    /// <summary>Stops tracking (at log-out): the user and group are dropped until the next Initialize.</summary>
    public static void Stop()
    {
        Initialized = false;
        UserId = null;
        Group = null;
        Debug.Log("Analytics tracking stopped");
    }

    /// <summary>Records a registration/log-in event.</summary>
    public static void CreateRegisterEvent(string eventName, IDictionary parameters, bool isPartOfSession, bool eventRestricted)
    {
        TrackEvent(eventName, parameters, isPartOfSession, eventRestricted);
    }

    /// <summary>Records the sign-up of a profile whose server answer marks a new account ("new_account").</summary>
    public static void TrackSignup(Dictionary<string, object> profileJson, Profile profile)
    {
        if (profile == null || profileJson == null || !profileJson.Get<bool>("new_account", true, false))
        {
            return;
        }
        TrackEvent("Sign Up", new Dictionary<string, object> { { "group", Group } }, true, false);
    }

    public static void TrackEvent(string eventName, IDictionary parameters, bool isPartOfSession = true, bool eventRestricted = false)
    {
        Analytics.TrackEvent(eventName, parameters, isPartOfSession, eventRestricted);
    }
}
