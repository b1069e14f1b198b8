using System;

/// <summary>
/// A player of one background track (a part, a tab track or the metronome) that follows the
/// song's playback position; the background track synthesizer holds one for each track.
/// </summary>
public interface IMidiPlayer
{
    /// <summary>Whether the track sounds.</summary>
    bool DoPlay { get; set; }

    /// <summary>Follows the playback cursor (set once a frame).</summary>
    void SetPlaybackPosition(TimeSpan position);
}
