/*
 * Runs a two-song onboarding skill test. It fetches lead and rhythm song data at the suggested
 * levels, decodes both songs, plays the lead song and then the rhythm song, and finally opens an
 * evaluation page. Each fetched or decoded song is cached in a field, so a retry after a failure
 * fetches only what is still missing. The leadStarted and rhythmStarted flags hold the shared
 * progress: PlayNextSong reads and advances them, while RestartSong and RestartTest rewind them
 * and draw on one RestartCount budget. Begin must run first, because every later step reads the
 * state and onFinished callback it stores.
 */
using System;
using System.Collections;
using UniRx;
using UnityEngine;

public class OnboardingSkillTest
{
    private const int MaxRestarts = 3;

    /// <summary>
    /// Raw song metadata filled by DownloadSongData and kept across retries.
    /// </summary>
    private Song leadSongData;

    private Song rhythmSongData;

    /// <summary>
    /// Decoded songs ready for gameplay, filled by DecodeSong from the matching metadata.
    /// </summary>
    private LoadedSongData leadSong;

    private LoadedSongData rhythmSong;

    /// <summary>
    /// Progress flags: neither is set before the test, lead is set once the lead song starts, and
    /// both are set once rhythm starts.
    /// </summary>
    private bool leadStarted;

    private bool rhythmStarted;

    private OnboardingState state;

    private System.Action onFinished;

    public int LeadLevel
    {
        get
        {
            // Reads .Value, so a null suggestion from the state throws InvalidOperationException.
            return this.state.GetSuggestedLeadSkillLevel().Value;
        }
    }

    public int RhythmLevel
    {
        get
        {
            return this.state.GetSuggestedRhythmSkillLevel().Value;
        }
    }

    public int RestartCount
    {
        get;
        private set;
    }

    /// <summary>
    /// Counts down from three using the counter shared by both restart paths, so after two restarts
    /// of either kind, one is left.
    /// </summary>
    public int RestartsLeft
    {
        get
        {
            return 3 - this.RestartCount;
        }
    }

    public bool PlayerCanRestart
    {
        get
        {
            return this.RestartsLeft > 0;
        }
    }

    /// <summary>Set when a song of the test was paused for missing most of a section, so a hint may be offered.</summary>
    public bool HintSuggestionEnabled { get; private set; }

    public void EnableHintSuggestion()
    {
        HintSuggestionEnabled = true;
    }

    public void Begin(OnboardingState state, System.Action callback)
    {
        this.state = state;
        this.onFinished = callback;
        this.LoadSongs();
    }

    private void LoadSongs()
    {
        SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(this.LoadSongsRoutine(new Action<bool>(this.OnSongsLoaded)));
    }

    /// <summary>
    /// The loading screen is hidden in both cases; on failure a single "Try again" button is
    /// offered and its result goes to OnDownloadFailedChoice.
    /// </summary>
    private void OnSongsLoaded(bool success)
    {
        GenericLoadingScreen.Hide();
        if (success)
        {
            this.PlayNextSong();
            return;
        }
        GenericChoicePopup.Show("Privaren could not download the skill test song", "Make sure you are connected to the Internet and try again", new string[]
        {
            "Try again"
        }, new Action<int?>(this.OnDownloadFailedChoice), false);
    }

    /// <summary>
    /// Runs four steps in order: download lead, download rhythm, decode lead, decode rhythm. A step
    /// is skipped when its field is already filled, and the routine reports false at the first step
    /// that leaves its field null; each decode reads the Song that its download filled.
    /// </summary>
    private IEnumerator LoadSongsRoutine(Action<bool> callback)
    {
        GenericLoadingScreen.Show("Preparing some songs for you...", "Loading songs", false);
        if (this.leadSongData == null)
        {
            yield return this.DownloadSongData("lead", this.LeadLevel, delegate (Song songData)
            {
                this.leadSongData = songData;
            });
            if (this.leadSongData == null)
            {
                callback(false);
                yield break;
            }
        }
        if (this.rhythmSongData == null)
        {
            yield return this.DownloadSongData("rhythm", this.RhythmLevel, delegate (Song songData)
            {
                this.rhythmSongData = songData;
            });
            if (this.rhythmSongData == null)
            {
                callback(false);
                yield break;
            }
        }
        if (this.leadSong == null)
        {
            yield return this.DecodeSong(this.leadSongData, delegate (LoadedSongData song)
            {
                this.leadSong = song;
            });
            if (this.leadSong == null)
            {
                callback(false);
                yield break;
            }
        }
        if (this.rhythmSong == null)
        {
            yield return this.DecodeSong(this.rhythmSongData, delegate (LoadedSongData song)
            {
                this.rhythmSong = song;
            });
            if (this.rhythmSong == null)
            {
                callback(false);
                yield break;
            }
        }
        callback(true);
        yield break;
    }

    private IEnumerator DownloadSongData(string category, int level, Action<Song> callback)
    {
        // Polls once per frame until the query's delegate fires, because the query reports its
        // result only through that delegate.
        bool done = false;
        Song result = null;
        YmApiDataModelsQueries.OnboardingSong(category, level, delegate (Song data)
        {
            done = true;
            result = data;
        });
        while (!done)
        {
            yield return null;
        }
        // A null result is logged and still passed on, and the caller treats null as failure.
        if (result == null)
        {
            Debug.LogErrorFormat("Failed to download SongData for {0} level {1}", new object[]
            {
                category,
                level
            });
        }
        callback(result);
        yield break;
    }

    private IEnumerator DecodeSong(Song songData, Action<LoadedSongData> callback)
    {
        GenericLoadingScreen.Show("Preparing a " + songData.Category.ToLower() + " song for you...", "Loading songs", false);
        // ToYieldInstruction(false) lets the coroutine wait on the load observable and keeps any
        // error in HasError and Error instead of throwing it, so the else branch sees only
        // successful results.
        var asyncSongDecoder = SongLoader.LoadSong(songData).ToYieldInstruction(false);
        yield return asyncSongDecoder;
        if (asyncSongDecoder.HasError)
        {
            Debug.LogError("Failed to load SongData: " + asyncSongDecoder.Error);
            callback(null);
        }
        else
        {
            callback(asyncSongDecoder.Result);
        }
        yield break;
    }

    /// <summary>
    /// The two flags give three states. With neither set, the lead song starts. With only lead set,
    /// the lead score is recorded (not when RestartSong replays the rhythm song) and the rhythm
    /// song starts. With both set, the rhythm score is recorded and the evaluation opens.
    /// </summary>
    public void PlayNextSong()
    {
        PlayNextSong(true);
    }

    private void PlayNextSong(bool recordLeadScore)
    {
        if (rhythmStarted)
        {
            // The rhythm branch also stops gameplay before exiting it, then hands the state to the
            // evaluation page, whose close result goes to OnEvaluationClosed.
            state.FinishRhythmExercise();
            OnboardingScoreOverlay.Hide();
            SingletonBehaviour<MainGameplayController>.Instance.Stop();
            SingletonBehaviour<MainGameplayController>.Instance.ExitMainGameplay(null);
            OnboardingEvaluationMenuPage.Show(state, OnEvaluationClosed);
        }
        else
        {
            if (leadStarted && recordLeadScore)
            {
                state.FinishLeadExercise();
            }
            SingletonBehaviour<MainGameplayController>.Instance.ExitMainGameplay(null);
            // StartCoroutine runs StartSongRoutine up to its first yield at once, so that routine
            // still sees the old leadStarted value. The flags below change only after this call.
            SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(this.StartSongRoutine(leadStarted ? rhythmSongData : leadSongData, leadStarted ? rhythmSong : leadSong));
            if (!leadStarted)
            {
                leadStarted = true;
            }
            else
            {
                rhythmStarted = true;
            }
        }
    }

    private IEnumerator StartSongRoutine(Song songData, LoadedSongData song)
    {
        string category = songData.Category.ToUpper();
        // Because the caller flips the flags afterwards, leadStarted is still false while the lead
        // song starts, giving step 1, and true for the rhythm song, giving step 2.
        GetReadyMenuPage.Show(this.leadStarted ? 2 : 1, category);
        // The ready page stays up for two seconds before the score overlay appears, and it is
        // hidden only when EnterMainGameplay emits.
        yield return new WaitForSeconds(2f);
        OnboardingScoreOverlay.Show(category, songData.Level);
        MainGameplayController gameplayController = SingletonBehaviour<MainGameplayController>.Instance;
        AsyncScene[] requiredScenes = MainGameplayController.ScenesForCurrentInstrument();
        UniRx.IObservable<Unit> observable = gameplayController.EnterMainGameplay(new EvaluationInput(song, requiredScenes));
        Action<Unit> onNext = delegate (Unit unit)
        {
            GetReadyMenuPage.Hide();
        };
        observable.Subscribe(onNext);
        yield break;
    }

    private void OnEvaluationClosed(bool restart)
    {
        // A restart request takes effect only while PlayerCanRestart holds; otherwise nothing
        // happens and onFinished is not called.
        if (restart)
        {
            RestartTest();
        }
        else
        {
            state.SkillTestPlayed = true;
            onFinished();
        }
    }

    /// <summary>
    /// Clearing both flags makes PlayNextSong start again from the lead song without recording a
    /// score, since leadStarted is then false.
    /// </summary>
    private void RestartTest()
    {
        if (PlayerCanRestart)
        {
            RestartCount++;
            leadStarted = false;
            rhythmStarted = false;
            PlayNextSong();
        }
    }

    public void SkipSong()
    {
        // The skipped mark goes onto the overlay's calculator before PlayNextSong records the
        // current exercise and moves on.
        MenuPage<OnboardingScoreOverlay>.Instance.EvaluationCalculator.Skipped = true;
        PlayNextSong();
    }

    /// <summary>
    /// Clears only the flag of the song in progress. During rhythm, leadStarted stays true, so
    /// PlayNextSong(false) starts rhythm again; during lead, leadStarted is cleared, so lead starts
    /// again. Each call spends one shared restart.
    /// </summary>
    public void RestartSong()
    {
        if (PlayerCanRestart)
        {
            RestartCount++;
            if (rhythmStarted)
            {
                rhythmStarted = false;
            }
            else
            {
                leadStarted = false;
            }
            PlayNextSong(false);
        }
    }

    private void OnDownloadFailedChoice(int? choice)
    {
        // Only index 0, the single "Try again" button, retries; any other value, including null,
        // marks the test as played and ends it.
        if (choice == 0)
        {
            LoadSongs();
        }
        else
        {
            state.SkillTestPlayed = true;
            onFinished();
        }
    }
}
