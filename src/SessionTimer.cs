using UnityEngine;

/// <summary>
/// Times the app session: Initialize notes when it began (by the engine's real time since start),
/// Shutdown logs how long it lasted and stops timing.
/// </summary>
public static class SessionTimer
{
    private static float? startedAt;

    public static void Initialize()
    {
        startedAt = Time.realtimeSinceStartup;
    }

    public static void Shutdown()
    {
        if (startedAt == null)
        {
            return;
        }
        Debug.Log("Session lasted " + (Time.realtimeSinceStartup - startedAt.Value).ToString("0.0") + " s");
        startedAt = null;
    }
}
