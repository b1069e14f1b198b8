// Stands in for the Pushwoosh push-notification SDK's Pushwoosh object; plain stand-in, not rebuilt:
// there is no push service here, so there is no device id. A local notification is logged with the time it is
// due, and never shown. A notification the player opens is the one the platform hands over with
// NotificationOpened (the Player's `push` command), as a device does when the player taps it: it is the launch
// notification, and the app, in the background meanwhile, is paused, resumes at the next frame and gets it
// (OnPushNotificationsOpened, with its payload).
using System;
using System.Collections.Generic;
using UnityEngine;

public class Pushwoosh
{
    static readonly Pushwoosh instance = new Pushwoosh();

    public static Pushwoosh Instance { get { return instance; } }

    string launchNotification;

    public event Action<string> OnPushNotificationsOpened;

    public string HWID { get { return string.Empty; } }

    public string GetLaunchNotification()
    {
        return launchNotification;
    }

    public void ClearLaunchNotification()
    {
        launchNotification = null;
    }

    public void ScheduleLocalNotification(string text, int seconds)
    {
        ScheduleLocalNotification(text, seconds, null);
    }

    public void ScheduleLocalNotification(string text, int seconds, IDictionary<string, string> userdata)
    {
        DateTime due = DateTime.Now.AddSeconds(seconds);
        string data = "";
        if (userdata != null)
            foreach (KeyValuePair<string, string> pair in userdata) data += (data.Length == 0 ? " {" : ", ") + pair.Key + ": " + pair.Value;
        Debug.Log("Pushwoosh: local notification \"" + text + "\" due in " + seconds + " s (" + due.ToString("yyyy-MM-dd HH:mm") + ")" + (data.Length > 0 ? data + "}" : ""));
    }

    /// <summary>
    /// The player opens a push notification (its payload as Pushwoosh delivers it, JSON): it becomes the launch
    /// notification, and the app, which was in the background, is paused and resumes as the next frame starts.
    /// </summary>
    public void NotificationOpened(string payload)
    {
        launchNotification = payload;
        EngineLoop.PauseApplication(true);
        EngineLoop.beforeFrame += () =>
        {
            EngineLoop.PauseApplication(false);
            if (OnPushNotificationsOpened != null) OnPushNotificationsOpened(payload);
        };
    }
}
