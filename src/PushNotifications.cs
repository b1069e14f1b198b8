using UnityEngine;

/// <summary>
/// Push notifications on mobile devices: started once at app start; the start sequence waits
/// (WaitUntilInitialized) until they are set up before it goes on. A notification the player opens
/// takes the app to its link (the payload's "dl"), once the app is ready (DeepLinkRouter).
/// </summary>
public static class PushNotifications
{
    public static bool Initialized { get; private set; }

    public static void Initialize()
    {
        if (Initialized)
        {
            return;
        }
        Pushwoosh.Instance.OnPushNotificationsOpened += PushNotificationsListener.OpenNotificationLink;
        Initialized = true;
    }

    public static CustomYieldInstruction WaitUntilInitialized()
    {
        return new WaitUntil(() => Initialized);
    }
}
