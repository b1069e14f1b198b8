using System;

/// <summary>
/// A backing track that an outside player (a deck, e.g. a video player) plays: the song is the
/// playback source it holds. Disposing the song disposes the source.
/// </summary>
public class DeckSourceSong : BackingTrackSong
{
    public DeckSourceSong(IPlaybackSource playbackSource)
    {
        PlaybackSource = playbackSource;
    }

    public IPlaybackSource PlaybackSource { get; private set; }

    public override TimeSpan Duration
    {
        get { return PlaybackSource != null ? PlaybackSource.Duration : TimeSpan.Zero; }
    }

    public override void Dispose()
    {
        var disposable = PlaybackSource as IDisposable;
        if (disposable != null)
        {
            disposable.Dispose();
        }
        PlaybackSource = null;
    }
}
