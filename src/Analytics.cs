/*
 * Every public entry point funnels into Record, which turns an event name, an optional category,
 * an optional label and optional key/value data into one line passed to Debug.Log. The entry
 * points differ only in the fixed category, label or name suffix they supply. Timed events are the
 * only shared state: StartTimedEvent stores a start time per name in a static dictionary, and
 * EndTimedEvent removes it and turns the elapsed real time into the label. A start must come
 * before its matching end for a duration to appear; an end alone still logs, just without one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// The game's analytics front: every call names an event (sometimes with a category, a label and
/// properties) and records it. The two flags most calls pass say whether the event belongs to the
/// play session and whether it is restricted to the game's own analytics. Recorded events are
/// written to the log; timed events are logged with the seconds since they were started.
/// </summary>
public static class Analytics
{
    public enum Source
    {
        DeepLink,
        InternalNotification,
        SongContextMenu,
        SongDetails,
        SongEnd,
        SongList,
        UserList,
        GuidedLesson
    }

    /// <summary>
    /// Start times from Time.realtimeSinceStartup, keyed by event name. Starting the same name
    /// twice keeps only the later time, and an entry lives until EndTimedEvent removes it, so one
    /// name tracks only one running interval.
    /// </summary>
    static readonly Dictionary<string, float> timedEventStarts = new Dictionary<string, float>();

    public static void LogEvent(string eventName, string category)
    {
        Record(eventName, category, null, null);
    }

    public static void LogEvent(string eventName, string category, string label, IDictionary data, bool isPartOfSession, bool eventRestricted)
    {
        Record(eventName, category, label, data);
    }

    /// <summary>
    /// Record only sees the data argument, so addTimestamp is handled here. The caller's entries
    /// are copied into a new dictionary keyed by each key's ToString, which leaves the caller's
    /// dictionary unchanged, and then the time is added.
    /// </summary>
    public static void LogEvent(string eventName, IDictionary data = null, bool isPartOfSession = true, bool eventRestricted = false, bool addTimestamp = false)
    {
        if (addTimestamp)
        {
            var withTime = new Dictionary<string, object>();
            if (data != null)
            {
                foreach (DictionaryEntry entry in data)
                {
                    withTime[entry.Key.ToString()] = entry.Value;
                }
            }
            // Round-trip "o" format of the UTC clock, ending in Z; a caller entry already named
            // Timestamp is overwritten.
            withTime["Timestamp"] = DateTime.UtcNow.ToString("o");
            data = withTime;
        }
        Record(eventName, null, null, data);
    }

    public static void Log(string eventName, string category, string label, IDictionary data = null, bool isPartOfSession = false, bool eventRestricted = false)
    {
        Record(eventName, category, label, data);
    }

    public static void CustomEvent(string eventName, string category, string label, IDictionary data)
    {
        Record(eventName, category, label, data);
    }

    public static void TrackEvent(string eventName, IDictionary data = null, bool isPartOfSession = true, bool eventRestricted = false)
    {
        Record(eventName, null, null, data);
    }

    public static void Track(string eventName, IDictionary data, bool isPartOfSession, bool eventRestricted)
    {
        Record(eventName, null, null, data);
    }

    public static void SendEvent(string eventName, IDictionary data)
    {
        Record(eventName, null, null, data);
    }

    public static void SendAnalytics(string eventName, IDictionary data, bool isPartOfSession, bool eventRestricted)
    {
        Record(eventName, null, null, data);
    }

    public static void SendLog(string eventName, IDictionary data, bool isPartOfSession, bool eventRestricted)
    {
        Record(eventName, null, null, data);
    }

    /// <summary>An event for the second analytics outlet (an ad's source when it opens).</summary>
    public static void FlurrySendLog(string eventName, IDictionary data)
    {
        Record(eventName, null, null, data);
    }

    public static void SendFeatureEvent(string eventName, IDictionary data, bool isPartOfSession, bool eventRestricted)
    {
        // Like the UI and Menu variants below, the category is fixed and shows in brackets in the
        // logged line.
        Record(eventName, "Feature", null, data);
    }

    public static void TrackUIEvent(string eventName, IDictionary data, bool isPartOfSession, bool eventRestricted)
    {
        Record(eventName, "UI", null, data);
    }

    public static void TrackMenuEvent(string eventName, IDictionary data, bool isPartOfSession, bool eventRestricted)
    {
        Record(eventName, "Menu", null, data);
    }

    public static void LogSimpleEvent(string eventName, IDictionary data, bool isPartOfSession, bool eventRestricted)
    {
        Record(eventName, null, null, data);
    }

    public static void TrackNotification(string action, IDictionary data = null)
    {
        // For example, action "Opened" logs "Analytics: Notification Opened [Notification]"
        // followed by any data pairs.
        Record("Notification " + action, "Notification", null, data);
    }

    public static void SendTunerPrefEvent(string tunerPreference)
    {
        Record("Tuner Preference", "Tuner", tunerPreference, null);
    }

    public static void TrackLinkOpened(string eventName, IDictionary data, string url)
    {
        // The url becomes the label, so it appears in parentheses after the category.
        Record(eventName, "Link", url, data);
    }

    public static void GUIPageViewed(string pageName)
    {
        Record("Page Viewed", "Screen", pageName, null);
    }

    public static void LogPageView(string pageName)
    {
        // Produces the same line as GUIPageViewed.
        Record("Page Viewed", "Screen", pageName, null);
    }

    public static void LogImpression(string viewName)
    {
        // For example, viewName "Home" logs "Analytics: Home Impression [Screen] (Home)".
        Record(viewName + " Impression", "Screen", viewName, null);
    }

    public static void TrackViewOpened(string viewName)
    {
        Record(viewName + " Opened", "Screen", viewName, null);
    }

    public static void ScreenEntered(string screenName)
    {
        // Screen timing reuses the timed-event table, so ScreenExited must get the same screenName
        // for the duration to be found.
        StartTimedEvent(screenName, null);
    }

    public static void ScreenExited(string screenName)
    {
        EndTimedEvent(screenName, null);
    }

    public static void LogScreenEvent(string screenName, string songId, IDictionary data)
    {
        Record(screenName, "Screen", songId, data);
    }

    public static void LogAuth(string action)
    {
        Record(action, "Auth", null, null);
    }

    public static void EditParentAccountInfo(string action)
    {
        Record(action, "Parent Account", null, null);
    }

    public static void StartTimedEvent(string eventName, IDictionary data)
    {
        timedEventStarts[eventName] = Time.realtimeSinceStartup;
        // Logged as "<name> Started" without category or label.
        Record(eventName + " Started", null, null, data);
    }

    public static void EndTimedEvent(string eventName, IDictionary data)
    {
        float start;
        string label = null;
        // Without a stored start the label stays null and Record omits the parentheses, so the end
        // is still logged.
        if (timedEventStarts.TryGetValue(eventName, out start))
        {
            // Removing the start means a second end for the same name logs without a duration.
            timedEventStarts.Remove(eventName);
            // For example, a start at 10.0 s and an end at 12.5 s gives "2.50 s". ToString uses
            // the current culture, so the decimal separator can differ.
            label = (Time.realtimeSinceStartup - start).ToString("0.00") + " s";
        }
        Record(eventName + " Ended", null, label, data);
    }

    /// <summary>
    /// Reports that the user reached a milestone of the free ad lessons (e.g. the first or the fourth
    /// ad of the first lesson), with the profile it happened to.
    /// </summary>
    public static void TrackAdMilestone(Profile profile, AdLessonMilestone milestone)
    {
        // The milestone's enum name is the event name, and profile is dereferenced for its Id, so
        // it must not be null.
        Record(milestone.ToString(), "Ads", null, new Dictionary<string, object> { { "Profile Id", profile.Id } });
    }

    static void Record(string eventName, string category, string label, IDictionary data)
    {
        // For example, Record("Tuner Preference", "Tuner", "Standard", {Mode=1}) logs "Analytics:
        // Tuner Preference [Tuner] (Standard) Mode=1"; a null or empty category or label is left
        // out.
        var line = new StringBuilder("Analytics: ").Append(eventName);
        if (!string.IsNullOrEmpty(category))
        {
            line.Append(" [").Append(category).Append(']');
        }
        if (!string.IsNullOrEmpty(label))
        {
            line.Append(" (").Append(label).Append(')');
        }
        if (data != null)
        {
            foreach (DictionaryEntry entry in data)
            {
                // Pairs follow the dictionary's enumeration order, and StringBuilder.Append of a
                // null value adds nothing, giving "key=".
                line.Append(' ').Append(entry.Key).Append('=').Append(entry.Value);
            }
        }
        Debug.Log(line.ToString());
    }
}
