using System.Collections.Generic;

/// <summary>
/// The mini-game half of SessionMetrics: how a mini-game ended, kept apart because it reads the
/// running mini-game's type and mode from MiniGameMain.
/// </summary>
public partial class SessionMetrics
{
    /// <summary>
    /// Records how the running mini-game ended ("succeeded", "failed", "quit", "restarted") with its
    /// type and mode, as a session event.
    /// </summary>
    public static void AddCurrentMinigame(MiniGameMain miniGame, string outcome)
    {
        QueueEvent("MinigamePlayed", new EventParameters(new Dictionary<string, object>
        {
            { "outcome", outcome },
            { "type", MiniGameMain.gameType.ToString() },
            { "mode", MiniGameMain.gameMode.ToString() },
        }));
    }
}
