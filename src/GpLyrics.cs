using System;
using System.Collections.Generic;
using System.Linq;
using PhoneGuitarTab.Tablature.GuitarPro;
using MusicScore;

/// <summary>
/// Safe representation of lyrics on GP files.
/// This class loads the Guitar pro objects and creates cursors for the game internal format.
/// </summary>
public class GpLyrics : IGpLyrics
{
    internal readonly string rawLyricsString;
    internal readonly List<List<Beat>> beatLists;

    GpLyrics(string rawLyricsString, List<List<Beat>> beatLists)
    {
        this.rawLyricsString = rawLyricsString;
        this.beatLists = beatLists;
    }

    public static IGpLyrics Make(GpFile gp_file)
    {
        Lyrics lyrics = gp_file.Header.Lyrics;
        if (lyrics == null)
            return null;

        int n_tracks = gp_file.Body.Tracks.Length;
        MeasureTrackPair[] m_t_pairs = gp_file.Body.MeasureTrackPairs;
        // TrackNumber counts from 1. An out-of-range track gives no lyrics instead of throwing.
        int my_track_index = lyrics.TrackNumber - 1;
        if (my_track_index < 0 || my_track_index >= n_tracks)
            return null;

        // MeasureTrackPairs is laid out measure by measure, with one entry per track. For example,
        // with 3 tracks, measure 2 of track index 1 is at 3*2+1 = 7.
        var beatLists = Enumerable.Range(0, gp_file.Body.Measures.Length).Select((measure_index) => m_t_pairs[(n_tracks * measure_index) + my_track_index].Beats).ToList();

        // Only the first lyrics line is used.
        return new GpLyrics(lyrics.Lines[0], beatLists);
    }

    /// <summary>
    /// Create a cursor for lyrics synchronized to the music score.
    /// </summary>
    /// <param name="grid">Time grid for specific score.</param>
    /// <returns>Created cursor instance.</returns>
    public GpLyricsCursor MakeLyricsCursor(ScoreTimeGrid grid)
    {
        var splits = GpLyricsConverter.Convert(this, grid).ToList();

        // Null means the lyrics placed no syllable on any note, so callers must handle a missing
        // cursor.
        return splits.Count > 0 ? new GpLyricsCursor(splits) : null;
    }
}
