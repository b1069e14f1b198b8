/// <summary>
/// Write-only volume, play and transpose settings, plus position, speed and optional loop and play
/// ranges.
/// </summary>
public interface INotesTrackSynthesizer {
    float TrackVolume {
        set;
    }

    bool DoPlay {
        set;
    }

    int MidiTransposeSemitones {
        set;
    }

    void SetPlaybackPosition(System.TimeSpan position, double playbackSpeed, TimeRange? loopRange, TimeRange? playRange);
}
