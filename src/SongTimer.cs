using UnityEngine;

/// <summary>
/// Times how long a song is played: the time spent paused (pause menu open) is counted apart, so
/// the played time leaves it out. PauseTimer while already paused and ResumeTimer while running do
/// nothing.
/// </summary>
public static class SongTimer
{
    private static float? pausedAt;
    private static float pausedSeconds;

    /// <summary>Seconds spent paused so far, the running pause included.</summary>
    public static float PausedSeconds
    {
        get { return pausedSeconds + (pausedAt.HasValue ? Time.realtimeSinceStartup - pausedAt.Value : 0f); }
    }

    public static void PauseTimer()
    {
        if (pausedAt.HasValue)
        {
            return;
        }
        pausedAt = Time.realtimeSinceStartup;
    }

    public static void ResumeTimer()
    {
        if (!pausedAt.HasValue)
        {
            return;
        }
        pausedSeconds += Time.realtimeSinceStartup - pausedAt.Value;
        pausedAt = null;
    }
}
