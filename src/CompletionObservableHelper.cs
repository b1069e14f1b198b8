using UniRx;

public static class CompletionObservableHelper
{
    /// <summary>
    /// Audio buffer size in samples below which a warning is shown when playing YouTube songs.
    /// </summary>
    const int YouTubeSongMinBufferSize = 128;

    /// <summary>
    /// Returns an observable that checks if, in case a song is opened from YouTube,
    /// the audio buffer size is sufficiently high enough to play YouTube songs. If not, a minor warning message
    /// is shown throguh the popup manager.
    /// </summary>
    public static IObservable<Unit> OpenAudioBufferCheckForYouTubeSong(SongData songData)
    {
        // Songs that are not from YouTube complete at once, so callers can always chain this
        // check.
        return SongOriginUtility.IsYouTubeOrigin(songData) ? CheckYoutubeBufferSize() : Observable.ReturnUnit();
    }

    /// <summary>
    /// Returns an observable that checks if a YoutTube song is opened and the audio buffer size is sufficiently high enough
    /// to play YouTube songs. If not, a minor warning message is shown throguh the popup manager.
    /// </summary>
    public static IObservable<Unit> OpenAudioBufferCheckForYouTubeSong(SongPartLoadData songPartLoadData)
    {
        return songPartLoadData.AudioUrlType == SongPartLoadData.AudioUrlTypeFormat.YouTube ? CheckYoutubeBufferSize() : Observable.ReturnUnit();
    }

    static IObservable<Unit> CheckYoutubeBufferSize()
    {
        // Defer reads the buffer size when the observable is subscribed to, not when it is
        // created.
        return Observable.Defer(CheckYoutubeBufferSizeInternal);
    }

    static IObservable<Unit> CheckYoutubeBufferSizeInternal()
    {
        var bufferSize = AudioEngine.Instance.OutputState.Value.BufferSize;
        // The warning is shown only on standalone builds, and only while the flag says it has not
        // been shown already. For example, a 64-sample buffer triggers it and 128 does not.
        if (PlatformDefines.Standalone &&
            bufferSize < YouTubeSongMinBufferSize &&
            !(bool)UserSettings.IsYouTubeBufferWarningShownAlready)
        {
            // The observable completes once the popup is dismissed, so the song opens only after
            // the player presses OK.
            return GenericChoicePopup.ShowAsObservable("Small audio buffer size", $"Buffer size of {bufferSize} samples might be unstable with YouTube songs. Audio buffer size can be increased in the settings menu if necessary.", new[] { "OK" }, false)
                .AsSingleUnitObservable();
        }
        return Observable.ReturnUnit();
    }
}
