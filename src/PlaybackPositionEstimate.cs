using System;

/// <summary>
/// An estimate of where the native engine thinks playback is.
/// Multithreaded, immutable copy-type.
/// </summary>
public struct PlaybackPositionEstimate
{
    /// <summary>
    /// Value types with readonly fields, so copies can be read across threads without locks.
    /// </summary>
    public readonly TimeSpan PlaybackPosition;
    public readonly DSPTime TimeSampled;

    public PlaybackPositionEstimate(TimeSpan playbackPosition, DSPTime timeSampled)
    {
        PlaybackPosition = playbackPosition;
        TimeSampled = timeSampled;
    }
}
