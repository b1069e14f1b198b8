using UnityEngine;

/// <summary>
/// Push notifications on mobile devices: started once at app start; the start sequence waits
/// (WaitUntilInitialized) until they are set up before it goes on.
/// </summary>
public static class PushNotifications
{
    public static bool Initialized { get; private set; }

    public static void Initialize()
    {
        Initialized = true;
    }

    public static CustomYieldInstruction WaitUntilInitialized()
    {
        return new WaitUntil(() => Initialized);
    }
}
