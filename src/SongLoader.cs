/*
 * Loads all the parts of a song at once (backing audio, exercise data with its annotation
 * resources, lyrics, and an empty crosstalk slot) and merges them into one LoadedSongData, feeding
 * a single weighted progress value to the loading screen. PlaySong and OpenInEditor wrap
 * LoadSongForGameplay in the generic loading screen, which runs the load and then enters gameplay
 * or opens the editor, or shows an error popup. LoadSongForGameplay frees other songs' cached
 * exercise data each time it is subscribed. ReloadCurrentSong drops the cached exercise of the
 * latest session song, fetches it again and restarts it through PlaySong.
 */
using System;
using UnityEngine;
using UniRx;
using BestHTTP;
using Privaren.Networking;
using Privaren.Analysis;
using System.Collections.Generic;
using SongSessionData = EvaluationInput;
using ExerciseFileData = ExerciseDataNew;
using SongAudio = BackingTrackSong;
using LyricsData = LyricsFile;
using AnnotationResourceLoader = AnnotationProcessor;
using AudioSourceInfo = SongAudioLink.AudioMetaData;

public static class SongLoader
{
    /// <summary>
    /// Share of the combined progress given to each loading part; audio dominates, so the bar
    /// mostly tracks the audio download.
    /// </summary>
    private static readonly Dictionary<Progress, float> Weights = new Dictionary<Progress, float>()
    {
        { Progress.AudioMetadata, 0.01f },
        { Progress.CrosstalkData, 0.00f },
        { Progress.ExerciseFile,  0.01f },
        { Progress.LyricsFile,    0.10f },
        { Progress.AudioFile,     0.87f },
        { Progress.AnnotationResources, 0.10f}
    };

    public static UniRx.IObservable<LoadedSongData> LoadSong(Song song, int[] timeSectionIds = null, bool fullExercise = false, Action<AudioSourceInfo> audioUrlResolved = null)
    {
        // Combined progress is the sum of each part's fraction times its weight: audio half done
        // adds 0.5 × 0.87 = 0.435, and finished lyrics add 0.10.
        CombinedProgress<Progress, float> parts = new CombinedProgress<Progress, float>(ReportLoadingProgress, Weights, (output, fraction, weight) => output + fraction * weight);

        // CombineLatest waits until every source has produced a value before building
        // LoadedSongData, so one failing source fails the whole load; the exercise tuple is split
        // into file data and events.
        return Observable
               .CombineLatest(
                    LoadAudio(song, audioUrlResolved, parts[Progress.AudioFile], parts[Progress.AudioMetadata]),
                    LoadCrosstalkData(song, parts[Progress.CrosstalkData]),
                    LoadExercise(song, timeSectionIds, fullExercise, parts[Progress.ExerciseFile], parts[Progress.AnnotationResources]),
                    LoadLyrics(song, parts[Progress.LyricsFile]),
                    (audio, crosstalkData, exerciseFileData, lyricsFileData) =>
                        new LoadedSongData(song, exerciseFileData.Item1, audio, exerciseFileData.Item2, crosstalkData, lyricsFileData)
                )
               .Do(data => ReportLoadingProgress(1));
    }

    /// <summary>
    /// A locally stored track wins over the network; a song without audio yields null at once.
    /// </summary>
    private static UniRx.IObservable<ReferenceCounted<SongAudio>> LoadAudio(Song song, Action<AudioSourceInfo> audioUrlResolved, UniRx.IProgress<float> progressMeta, UniRx.IProgress<float> progressAudio)
    {
        if (LocalSongAudio.IsAvailable(song))
        {
            return BackingTrackLoader.LoadLocal(song.SongAudioLink.AudioURL);
        }
        if (song.ContainsAudio)
        {
            return BackingTrackLoader.Load(song.SongAudioLink, audioUrlResolved, progressMeta, progressAudio);
        }
        else
        {
            // Both audio parts are marked done so the weighted total is not held back by audio
            // that will never load.
            progressMeta.Report(1);
            progressAudio.Report(1);
            return Observable.Return<ReferenceCounted<SongAudio>>(null);
        }
    }

    private static System.Uri GetLyricsUrl(Song song)
    {
        // Lyrics URL is the API base plus the song id, with the syllabus version parameters added.
        var urlBuilder = UrlBuilder.FromFormatWithBaseUrl(ApiAddresses.ApiAddress, "/songs/lyrics/{0}", song.SongId);
        SyllabusManager.AddSyllabusVersionParameters(urlBuilder);
        return urlBuilder;
    }

    private static UniRx.IObservable<LyricsData> LoadLyrics(Song song, UniRx.IProgress<float> progress)
    {
        if (song.HasLyricsFile)
        {
            var choreographyUrl = GetLyricsUrl(song);

            // Bytes are fetched with progress, parsed off the main thread, then handed back to the
            // main thread; errors are logged and still propagate, which fails the combined load.
            return HTTP
                   .RequestBytes(new BasicRequest(choreographyUrl), progress)
                   .ContinueWith(ParseLyricsResponse)
                   .ObserveOnMainThread()
                   .DoOnError(error =>
                   {
                       UnityEngine.Debug.LogError("Failed to load lyrics data: " + error);
                   });
        }
        else
        {
            // No lyrics file gives null lyrics instead of an error.
            return Observable.Return<LyricsData>(null);
        }
    }

    private static UniRx.IObservable<ReferenceCounted<SpectrumFilePreloader>> LoadCrosstalkData(Song song, UniRx.IProgress<float> progress)
    {
        // Crosstalk data has zero weight and always resolves to null straight away.
        progress.Report(1);
        return Observable.Return<ReferenceCounted<SpectrumFilePreloader>>(null);
    }

    private static UniRx.IObservable<UniRx.Tuple<ExerciseFileData, ExerciseData>> LoadExercise(Song song, int[] timeSectionIds, bool fullExercise, UniRx.IProgress<float> exerciseProgress, UniRx.IProgress<float> annotationsProgress)
    {
        // The exercise file becomes events for the chosen time sections, and the tuple is emitted
        // only after the annotation resources those events need have loaded.
        return ExerciseDataLoader
            .LoadExerciseData(song, exerciseProgress)
            .Select(fileData =>
            {
                var annotationsData = fileData.ToExerciseEvents(timeSectionIds, null, fullExercise, null, true);
                return UniRx.Tuple.Create(fileData, annotationsData);
            })
            .ContinueWith(tuple => LoadAnnotationResources(tuple.Item2, annotationsProgress)
                .Select(_ => tuple));
    }

    public static void OpenInEditor(Song songData, bool useEditor = false)
    {
        // The editor gets the song loaded with default sections and no full exercise.
        ShowLoadingScreenAndErrors(LoadSongForGameplay(songData), songData, loadedSongData =>
        {
            EditorUICanvas.ShowSong(SongUpload.FromLoadedSong(loadedSongData));
        });
    }

    public static void PlaySong(Song song, bool inPracticeMode = false, bool inMasteryMode = false, bool useGentleTimingTexts = false, int[] timeSectionIds = null, int? passedNotesRequired = null, bool isBallBouncingBeforeSongDisabled = false, bool noteDurationVisualisationEnabled = false, PlayMode playMode = PlayMode.Normal)
    {
        var mainGamePlayController = MainGameplayController.Instance;
        // Earlier song data is cleared before the new load starts.
        mainGamePlayController.ClearSongData();

        var scenes = MainGameplayController.ScenesForCurrentInstrument();

        // Observable which encodes the whole process
        ShowLoadingScreenAndErrors(
            LoadSongForGameplay(song, timeSectionIds, UseStrummingRegions())
            .Select(loadedSongData => new SongSessionData(loadedSongData, scenes) { TimeSectionIds = timeSectionIds, StartInPracticeMode = inPracticeMode, StartInMasteryMode = inMasteryMode, UseGentleTimingTexts = useGentleTimingTexts, NoteDurationVisualisationEnabled = noteDurationVisualisationEnabled, IsBallBouncingBeforeSongDisabled = isBallBouncingBeforeSongDisabled, PlayMode = playMode })
            .ContinueWith(sessionData => mainGamePlayController.EnterMainGameplay(sessionData)),
            song,
            _ => {}); // no extra actions when gameplay has started
    }

    public static void ReloadCurrentSong()
    {
        // Without a song from the latest session there is nothing to reload, so the call does
        // nothing.
        if (SongSessionData.Latest.LoadedSongData == null || SongSessionData.Latest.LoadedSongData.Song == null)
        {
            return;
        }

        // Practice mode is read before reloading so the restarted song keeps it; every other
        // PlaySong option falls back to its default.
        var wasInPracticeMode = MainGameplayController.Instance.InPracticeMode;

        // The cached copy must be released first, or LoadExerciseData would return the stale data.
        ExerciseDataLoader.ReleaseCacheForSong(SongSessionData.Latest.LoadedSongData.Song);

        UniRx.IObservable<ExerciseFileData> reloadedExercise = ExerciseDataLoader.LoadExerciseData(SongSessionData.Latest.LoadedSongData.Song);

        GenericWaitingScreen.ShowFor(
            reloadedExercise,
            exerciseFileData => PlaySong(exerciseFileData.Song, inPracticeMode: wasInPracticeMode),
            error =>
            {
                GenericErrorPopup.Show("Unable to reload SongData!");
            },
            "Reloading SongData from Privaren backend"
        );
    }

    private static UniRx.IObservable<UniRx.Unit> LoadAnnotationResources(ExerciseData exerciseData, UniRx.IProgress<float> progress)
    {
        try
        {
            // An AnnotationException is turned into an error observable instead of being thrown,
            // so it reaches the loading screen's error handler like other load failures.
            AnnotationResourceLoader.ParseAnnotations(exerciseData.Annotations);
        }
        catch (AnnotationException exception)
        {
            return UniRx.Observable.Throw<UniRx.Unit>(exception);
        }

        return AnnotationResourceLoader.LoadPracticeSectionResources(progress);
    }

    /// <summary>
    /// Loads everything you need to open a song in-game.
    /// </summary>
    private static UniRx.IObservable<LoadedSongData> LoadSongForGameplay(Song song, int[] timeSectionIds = null, bool fullExercise = false)
    {
        // Deferred so ReleaseCacheExcept and the loading run on each subscription, not when the observable is
        // built.
        return Observable.Defer(() =>
        {
            // Runs on each subscription: cached exercise data of every song except this one is
            // released before loading.
            ExerciseDataLoader.ReleaseCacheExcept(song);

            return LoadSong(song, timeSectionIds, fullExercise, ShowAudioSourceDescription);
        });
    }

    private static void ShowLoadingScreenAndErrors<T>(this UniRx.IObservable<T> source, Song song, Action<T> onSuccessfulLoading)
    {
        var data = song;

        // The song title labels the loading screen; any error goes to ShowSongLoadingError.
        GenericLoadingScreen.ShowFor(source, onSuccessfulLoading, error => { ShowSongLoadingError(data, error); }, data.Title, "Loading song");
    }

    private static void ShowSongLoadingError(Song song, Exception exception)
    {
        // Picks the message by exception type, one handler per listed type in order: a timeout
        // gives a fixed text, an HTTPException with Status -1 gives the connection hint, and an
        // AnnotationException gives a generic message.
        string message = TypeHelpers.Match<string,
            System.Exception,
            YouTubePlaybackSource.NotPlayableException,
            System.NotSupportedException,
            System.TimeoutException,
            Privaren.Networking.HTTPException,
            AnnotationException>
        (exception,
            error => error.Message,
            error => error.Message,
            _ => "Song loading timed out!",
            error => { return error.Status == -1 ? "Could not load song data. Please check your internet connection." : "Error loading song!"; },
            error => error.Message,
            error => "Error loading song!" );

        UnityEngine.Debug.LogErrorFormat("Error loading song ({0}): {1}", song.SongId, exception);

        GenericErrorPopup.Show(message);

        // After the popup, the pause menu is hidden and the mini-game end menu, when present, is
        // exited.
        PauseMenuPage.Hide();
        if (MiniGameMain.Instance.miniGameMenus.endGO.GetComponent<MiniGameEndMenu>() !=null)
        {
            MiniGameMain.Instance.miniGameMenus.endGO.GetComponent<MiniGameEndMenu>().ExitPressed();
        }
    }

    public static void ReportLoadingProgress(float progress)
    {
        // Only show if loading screen is visible
        if (MenuPage<GenericLoadingScreen>.Instance != null)
        {
            // Progress is cut to a whole percentage, so 0.456 shows "Loading... 45%".
            MenuPage<GenericLoadingScreen>.Instance.SetStep(string.Format("Loading... {0}%", (int)(progress * 100f)));
        }
    }

    public static void ShowAudioSourceDescription(AudioSourceInfo audioSource)
    {
        string text = GetAudioSourceDescription(audioSource);
        if (!string.IsNullOrEmpty(text))
        {
            MenuPage<GenericLoadingScreen>.Instance.SetDescription(text);
        }
    }

    /// <summary>
    /// Builds "Artist - Title", or the title alone without an artist; no title gives null, so the
    /// loading screen description stays as it was.
    /// </summary>
    private static string GetAudioSourceDescription(AudioSourceInfo audioSource)
    {
        if (string.IsNullOrEmpty(audioSource.Title))
        {
            return null;
        }

        string text = string.Empty;
        if (!string.IsNullOrEmpty(audioSource.Artist))
        {
            text = text + audioSource.Artist + " - ";
        }

        text += audioSource.Title;

        return text;
    }

    public static bool UseStrummingRegions()
    {
        // Both the retention flag and a bass or ukulele profile are needed; PlaySong passes the
        // result as the full-exercise option.
        return VariableDeclarations.Retention.UseStrummingRegionsAlways && (ProfileManager.CurrentInstrument == Instrument.Bass || ProfileManager.CurrentInstrument == Instrument.Ukulele);
    }

    public enum Progress
    {
        AudioMetadata,
        CrosstalkData,
        ExerciseFile,
        AudioFile,
        AnnotationResources,
        LyricsFile
    }

    private static UniRx.IObservable<LyricsData> ParseLyricsResponse(ByteResponse response)
    {
        // Lyrics parsing runs on the thread pool to keep it off the main thread.
        return Observable.Start(() => LyricsData.Parse(response.Data), UniRx.Scheduler.ThreadPool);
    }
}
