using System;

public static class INotesTrackSynthesizerExtensions
{
    /// <summary>
    /// Sets the playback position if the synthesizer is not null.
    /// </summary>
    public static void SafeSetPlaybackPosition(this INotesTrackSynthesizer synth,
        TimeSpan time, double deltaTimeSeconds, TimeRange? audibleTimeRange, TimeRange? dependentTimeRange)
    {
        // Extension methods can be called on a null reference, so the null check lives here and
        // not in each caller.
        if (synth == null)
        {
            return;
        }

        synth.SetPlaybackPosition(
            time,
            deltaTimeSeconds,
            audibleTimeRange,
            dependentTimeRange);
    }
}
