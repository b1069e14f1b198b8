// Stands in for the Pushwoosh push-notification SDK's Pushwoosh object; plain stand-in, not rebuilt:
// there is no push service here, so there is no device id and no launch notification, and local
// notifications are accepted and never shown.
using System.Collections.Generic;

public class Pushwoosh
{
    static readonly Pushwoosh instance = new Pushwoosh();

    public static Pushwoosh Instance { get { return instance; } }

    public string HWID { get { return string.Empty; } }

    public string GetLaunchNotification()
    {
        return null;
    }

    public void ClearLaunchNotification()
    {
    }

    public void ScheduleLocalNotification(string text, int seconds)
    {
    }

    public void ScheduleLocalNotification(string text, int seconds, IDictionary<string, string> userdata)
    {
    }
}
