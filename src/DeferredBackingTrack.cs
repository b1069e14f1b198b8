/*
 * A backing track whose playback and duration come straight from a video playback source.
 */
using System;

public class DeferredBackingTrack : BackingTrackSong
{
    public readonly VideoPlaybackSource DeferredPlaybackSource;

    public DeferredBackingTrack(VideoPlaybackSource source)
    {
        DeferredPlaybackSource = source;
    }

    public IPlaybackSource PlaybackSource => DeferredPlaybackSource;

    public override TimeSpan Duration => DeferredPlaybackSource.Duration;

    /// <summary>
    /// Left empty, so disposing the track never disposes the video source.
    /// </summary>
    public override void Dispose()
    {
    }
}
