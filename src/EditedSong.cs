using System;

/// <summary>
/// A backing track made in the song editor rather than loaded from a file: it plays from the
/// playback source it holds. Disposing the song disposes the source.
/// </summary>
public class EditedSong : BackingTrackSong
{
    public EditedSong(IPlaybackSource playbackSource)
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
