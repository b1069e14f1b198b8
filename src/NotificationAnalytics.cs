/*
 * Sends analytics for notifications. Read events are queued until SendPendingEvents flushes them,
 * while clicked and accessed events go out at once. Each queued or clicked event is tracked twice:
 * once with its properties prefixed by the event name, and once as a notification action with the
 * plain properties.
 */
using UnityEngine;
using System.Collections.Generic;


public static partial class NotificationAnalytics
{
    private const string GameCategory = "Game";
    private const string AccessedEvent = "Internal Notifications Accessed";
    private const string ReadEvent = "Internal Notification Read";
    private const string ClickedEvent = "Internal Notification Clicked";

    /// <summary>
    /// Static, so the queue is shared by all callers until it is sent or reset.
    /// </summary>
    private static List<AnalyticsEvent> pendingEvents = new List<AnalyticsEvent>();

    public static void Reset()
    {
        // Drops queued events without sending them.
        pendingEvents.Clear();
    }

    /// <summary>
    /// Sends every queued event and clears the queue.
    /// </summary>
    public static void SendPendingEvents()
    {
        foreach (AnalyticsEvent item in pendingEvents)
        { item.Send(); }
        pendingEvents.Clear();
    }

    public static void QueueForOnReadEvent<T>(DataNotification<T> target) where T : NotificationData
    { pendingEvents.Add(new AnalyticsEvent(ReadEvent, GameCategory, target.Data.GetAnalyticsData())); }

    public static void SendOnClickedEvent<T>(DataNotification<T> target) where T : NotificationData
    { (new AnalyticsEvent(ClickedEvent, GameCategory, target.Data.GetAnalyticsData())).Send(); }

    /// <summary>
    /// Logged by the client whenever the notification page is opened.
    /// </summary>
    public static void SendAccessedEvent()
    {
        Analytics.TrackEvent(AccessedEvent);
        Analytics.TrackNotification("Accessed");
    }

    private class AnalyticsEvent {
        public string Name { get; private set; }
        public string Category { get; private set; }
        public Dictionary<string, object> MixpanelData { get; private set; }
        public Dictionary<string, object> Data { get; private set; }

        public AnalyticsEvent(string name, string category, Dictionary<string, object> data) {
            Name = name;
            Category = category;

            MixpanelData = new Dictionary<string, object>();
            Data = new Dictionary<string, object>();

            foreach (KeyValuePair<string, object> pair in data) {
                // The prefix has no separator: key Type of a read event becomes "Internal
                // Notification ReadType".
                MixpanelData.Add(Name + pair.Key, pair.Value);
                Data.Add(pair.Key, pair.Value);
            }
        }

        public void Send()
        {
            Analytics.TrackEvent(Name, MixpanelData);
            // Maps the event name to its action label; a name matching none of them is only
            // tracked.
            if (Name == AccessedEvent)
            {
                Analytics.TrackNotification("Accessed", Data);
            }
            else if (Name == ReadEvent)
            {
                Analytics.TrackNotification("Read", Data);
            }
            else if (Name == ClickedEvent)
            {
                Analytics.TrackNotification("Clicked", Data);
            }
        }
    }
}
