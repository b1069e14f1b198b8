/*
 * Loads everything a song needs and drives the loading screen around it. LoadSongData first
 * downloads or skips the audio, passing on any audio metadata as it arrives, then combines
 * crosstalk data and scene assets into a SongContext. CreateSongContext folds that stream into a
 * single SongContext while showing the metadata on the loading screen. ShowSongInfo and PlaySong
 * hand that result to the editor UI or to gameplay through ShowLoadingScreenAndErrors. Progress
 * goes to ReportLoadingProgress, and failures go to OnLoadingError, which picks a message by
 * exception type.
 */
using UnityEngine;
using UniRx;
using Privaren.Analysis;

public static class SongDataManagerExtensions
{
    // resources loaded for a song, used when reporting progress
    public enum SongDataResource
    {
        AudioMetadata,
        CrosstalkData,
        ExerciseFile,
        AudioFile
    }

    /// <summary>
    /// The stream emits Left values carrying audio metadata any number of times, and a Right
    /// SongContext once the audio file is available. Each audio file starts a CombineLatest of
    /// crosstalk data and scene assets, so the context is built from the latest value of both.
    /// </summary>
    public static IObservable<Either<SongAudioLink.AudioMetadata, SongContext>> LoadSongData(SongData song, System.Func<SongDataResource, float, bool> onProgress = null)
    {
        // Binds onProgress to a fixed resource, so each loader reports plain percentages without
        // knowing which resource it is.
        System.Func<SongDataResource, IProgress<float>> createProgress =
            resource => new Progress<float>(percentage => onProgress(resource, percentage));

        return LoadAudioFile(song, createProgress(SongDataResource.AudioFile))
            .SelectMany(audioResult => audioResult.Switch<IObservable<Either<SongAudioLink.AudioMetadata, SongContext>>>(
                metadata => Observable.Return((Either<SongAudioLink.AudioMetadata, SongContext>)metadata),
                audioFile => Observable.CombineLatest(
                    LoadCrosstalkData(song, createProgress(SongDataResource.CrosstalkData)),
                    SceneAssetManager.LoadSceneAssetsForLevel(song),
                    (spectrumFile, sceneAssets) => (Either<SongAudioLink.AudioMetadata, SongContext>)new SongContext(song, sceneAssets, audioFile, spectrumFile))));
    }

    static IObservable<Either<SongAudioLink.AudioMetadata, ReferenceCounted<AudioFilePreloader>>> LoadAudioFile(SongData song, IProgress<float> progress)
    {
        // Songs without audio emit a single null audio file, so LoadSongData still builds a
        // SongContext, just without audio.
        if (song.ContainsAudio)
        {
            return song.SongAudioLink.DownloadSong(progress);
        }
        else
        {
            return Observable.Return<Either<SongAudioLink.AudioMetadata, ReferenceCounted<AudioFilePreloader>>>((ReferenceCounted<AudioFilePreloader>)null);
        }
    }

    static IObservable<ReferenceCounted<SpectrumFilePreloader>> LoadCrosstalkData(SongData song, IProgress<float> progress)
    {
        // Emits a single null without loading anything or using its arguments, which still gives
        // CombineLatest the one value it needs.
        IObservable<ReferenceCounted<SpectrumFilePreloader>> result = Observable.Return<ReferenceCounted<SpectrumFilePreloader>>(null);
        return result;
    }

    /// <summary>
    /// Shows song information to the user. The song assets are loaded first and the song information is shown when everything is loaded.
    /// </summary>
    public static void ShowSongInfo(SongData song)
    {
        ShowLoadingScreenAndErrors<SongContext>(CreateSongContext(song), song, EditorUICanvas.ShowSong);
    }

    /// <summary>
    /// Starts the song from the beginning. This loads song assets and then enters the gameplay scenes for the current instrument.
    /// </summary>
    public static void PlaySong(SongData song, bool startInPracticeMode = false, bool showTimingTexts = true, int[] timeSectionIds = null, bool disableBallBouncingBeforeSong = false, bool noteDurationVisualisationEnabled = false)
    {
        var mainGameplayController = MainGameplayController.Instance;

        // Previous song data is cleared before loading starts, even if this load later fails.
        mainGameplayController.ClearSongData();

        var scenes = MainGameplayController.ScenesForCurrentInstrument();

        var observable =
            CreateSongContext(song)
            .Select(songContext => new CreateSongContextAndShowAdIfNeededSuccessData(songContext, scenes)
            {
                TimeSectionIds = timeSectionIds,
                StartInPracticeMode = startInPracticeMode,
                ShowTimingTexts = showTimingTexts,
                NoteDurationVisualisationEnabled = noteDurationVisualisationEnabled,
                IsBallBouncingBeforeSongDisabled = disableBallBouncingBeforeSong
            })
            .ContinueWith(successData => mainGameplayController.EnterMainGameplay(successData));

        // EnterMainGameplay does the work inside ContinueWith, so OnGameplayCompleted has nothing
        // left to do with its Unit.
        observable.ShowLoadingScreenAndErrors(song, OnGameplayCompleted);
    }

    /// <summary>
    /// Construct song data loading request, reporting progress and showing song description on loading screen.
    /// </summary>
    static IObservable<SongContext> CreateSongContext(SongData song)
    {
        // Defer holds back asset preloading and downloading until the observable is subscribed,
        // and repeats them for each subscription.
        return Observable.Defer(() =>
        {
            SceneAssetManager.PreloadSceneAssetsForLevel(song);

            var songDataObservable = SongDataManagerExtensions.LoadSongData(song, ReportLoadingProgress);

            // Folds the stream into one value that starts as null. Metadata updates the loading
            // screen and keeps the current context, while a SongContext replaces it. The result is
            // emitted on completion, and it is null if only metadata arrived.
            return songDataObservable.Aggregate((SongContext)null, (currentContext, result) =>
                result.Switch<SongContext>(
                    (metadata) =>
                    {
                        ShowSongDescription(metadata);
                        return currentContext;
                    },
                    (songContext) => songContext));
        });
    }


    /// <summary>
    /// Shows a loading screen (mainly before going into gameplay) while loading content. Is notified about progress and any errors that occur.
    /// </summary>
    static void ShowLoadingScreenAndErrors<T>(this IObservable<T> observable, SongData song, System.Action<T> onComplete)
    {

        GenericLoadingScreen.ShowFor<T>(observable, onComplete, OnLoadingError, song.Title, "Loading song", false);

    }

    static void OnLoadingError(System.Exception failureCause)
    {
        // TypeHelpers.Match picks a message builder by exception type. YouTube and not-supported
        // errors show their own message text, while timeouts and all other failures get fixed
        // texts.
        string message = TypeHelpers.Match<string, System.Exception, YouTubePlaybackSource.NotPlayableException, System.NotSupportedException, System.TimeoutException>(failureCause,
        GetYouTubeErrorMessage,
        GetUnsupportedErrorMessage,
        GetTimeoutErrorMessage,
        GetGenericErrorMessage);

        Debug.LogError("Error loading song: " + failureCause);

        GenericErrorPopup.Show(message, null);

        MiniGamePauseMenu.Exit();

    }

    /// <summary>
    /// Progress is treated as a fraction of one: 0.456 for AudioFile shows "Downloading audio...
    /// 45% Done". Other resources show nothing, and the result is always true.
    /// </summary>
    public static bool ReportLoadingProgress(SongDataResource resource, float progress)
    {
        string description = null;

        switch (resource)
        {
            case SongDataResource.CrosstalkData:
                description = "Loading";
                break;
            case SongDataResource.AudioFile:
                description = "Downloading audio";
                break;
        }

        if (description == null)
        {
            return true;
        }

        MenuPage<GenericLoadingScreen>.Instance.SetStep(string.Format("{0}... {1}% Done", description, (int)(progress * 100F)));

        return true;
    }

    public static void ShowSongDescription(SongAudioLink.AudioMetadata metadata)
    {
        var description = GetSongDescription(metadata);

        if (!string.IsNullOrEmpty(description))
        {
            MenuPage<GenericLoadingScreen>.Instance.SetDescription(description, true);
        }
    }

    /// <summary>
    /// Builds "Artist - Title", or just the title when there is no artist. With no title it returns
    /// null, and ShowSongDescription then leaves the screen unchanged.
    /// </summary>
    static string GetSongDescription(SongAudioLink.AudioMetadata metadata)
    {
        if (string.IsNullOrEmpty(metadata.Title))
        {
            return null;
        }

        var description = string.Empty;

        if (!string.IsNullOrEmpty(metadata.Artist))
        {
            description = description + metadata.Artist + " - ";
        }

        description = description + metadata.Title;

        return description;
    }

    static void OnGameplayCompleted(UniRx.Unit unit)
    {

    }

    static string GetYouTubeErrorMessage(YouTubePlaybackSource.NotPlayableException exception)
    {
        return exception.Message;
    }

    static string GetUnsupportedErrorMessage(System.NotSupportedException exception)
    {
        return exception.Message;
    }

    static string GetTimeoutErrorMessage(System.TimeoutException timeOutProgress)
    {
        return "Song loading timed out!";
    }

    static string GetGenericErrorMessage(System.Exception failureCause)
    {
        return "Error loading song!";
    }
}
