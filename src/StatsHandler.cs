using System.Collections.Generic;

/// <summary>
/// Records the player's results on songs as session events; FailSong is called when the song
/// failed page opens.
/// </summary>
public static class StatsHandler
{
    public static void FailSong(SongData song)
    {
        SessionMetrics.QueueEvent("SongFailed", new EventParameters(new Dictionary<string, object> { { "song_id", song.SongId } }));
    }
}
