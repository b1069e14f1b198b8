using System;

public class DeferredBackingTrack : BackingTrackAudio
{
    public readonly DeferredSource DeferredPlaybackSource;

    public DeferredBackingTrack(DeferredSource source)
    {
        DeferredPlaybackSource = source;
    }

    public IPlaybackSource PlaybackSource => DeferredPlaybackSource;

    public override TimeSpan Duration => DeferredPlaybackSource.Duration;

    /// <summary>
    /// Disposing this wrapper leaves the deferred source untouched.
    /// </summary>
    public override void Dispose()
    {
    }
}
