/*
 * Sends chord-chart usage events to AnalyticsManager, keying each payload by the song's SongId.
 * The viewed event goes through the screen-change call rather than a plain track call.
 */
using System.Collections.Generic;

public static class ChordChartAnalytics
{
    public static void TrackChordChartPlayed(Song song, long duration, int successfulChords)
    {
        AnalyticsManager.Track("Chord Chart Played", new Dictionary<string, object>()
        {
            { "Song Id", song.SongId },
            { "Duration", duration },
            { "Successful Chords", successfulChords }
        });
    }

    public static void TrackChordChartViewed(Song song)
    {
        AnalyticsManager.TrackScreenChange("Chord Chart", new Dictionary<string, object>()
        {
            { "Song Id", song.SongId }
        });
    }
}
