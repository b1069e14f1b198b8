using System.Collections.Generic;

public static class ChordChartAnalytics
{
    /// <summary>
    /// Duration is sent as given, so its unit is whatever the caller measured.
    /// </summary>
    public static void TrackChordChartPlayed(SongInfo song, long duration, int successfulChords)
    {
        AnalyticsManager.TrackEvent("Chord Chart Played", new Dictionary<string, object>()
        {
            { "Song Id", song.SongId },
            { "Duration", duration },
            { "Successful Chords", successfulChords }
        });
    }

    public static void TrackChordChartViewed(SongInfo song)
    {
        AnalyticsManager.TrackScreenView("Chord Chart", new Dictionary<string, object>()
        {
            { "Song Id", song.SongId }
        });
    }
}
