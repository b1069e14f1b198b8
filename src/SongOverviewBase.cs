/*
 * A Unity UI panel that shows a song's parts, star scores and loading state, and starts play after
 * paywall, chord-trainer and licensing checks. Initialize uses the record from
 * SongLoader.GetSongAndScoreRecord when there is one; otherwise Reload fetches it asynchronously
 * behind a loading indicator. Either result flows through PopulateSong into Populate and the part
 * list. The reactive isLoaded flag is shared by the Loaded observable and the star stream built in
 * Awake. Play can run through genre selection and premium pages, which may loop back to PlaySong
 * or to genre selection.
 */
using System;
using System.Collections.Generic;
using DesignSystem.MainMenu;
using DG.Tweening;
using Logic.Analysis;
using Logic.Streaming;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Yalp;
using Yalp.Analysis;
using Yalp.Models;
using Yalp.Sanitizers;
using Yalp.Streaming;

public class SongOverviewBase : TaskUI
{
    /// <summary>
    /// Of these modes, only EndScreen changes behaviour here: it lets stars animate after gameplay
    /// exits and is passed on to the part list.
    /// </summary>
    public enum OverviewMode
    {
        Task,
        NoDetails,
        EndScreen,
    }

    public SongPartList SongPartList;
    public Fader LoadingIndicator;
    public Fader LoadingFailed;
    public Fader Content;
    public GameObject ExtraGoldBadge;

    [SerializeField]
    private Button retryButton;

    /// <summary>
    /// Initialize sets this from whether a record was found, and a successful Reload sets it to
    /// true; the failure path leaves it unchanged.
    /// </summary>
    private readonly ReactiveProperty<bool> isLoaded = new ReactiveProperty<bool>();

    private ObservedProperty<SongModel> songDataProperty;
    /// <summary>
    /// Filled as a side effect of IsChordTrainerAvailable and cleared on every Reload, so it only
    /// holds data for the song checked most recently.
    /// </summary>
    private Dictionary<string, object> chordTrainerData;
    private SongAndScoreRecord songAndScore;
    /// <summary>
    /// Not used here except to be passed unchanged to the part list.
    /// </summary>
    private int? minRequiredStarCount;

    public SongAndScoreRecord SongAndScore
    {
        get
        {
            return songAndScore;
        }

        private set
        {
            songAndScore = value;
        }
    }

    public SongModel SongData
    {
        get { return songDataProperty.Value; }
    }

    public int? PartIndex { get; private set; }

    public OverviewMode ViewMode { get; private set; }

    public bool Locked
    {
        get { return Task != null && Task.IsLocked; }
    }

    public bool IsLoaded
    {
        get { return isLoaded.Value; }
    }

    public UniRx.IObservable<SongAndScoreRecord> Loaded
    {
        get
        {
            // Emits once, giving the record as soon as isLoaded is true. Because a
            // ReactiveProperty replays its current value, late subscribers get the record
            // immediately when it is already loaded.
            return isLoaded.WhereTrue().Take(1).Select(_ => songAndScore);
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // The callback passes animate true, which PopulateSong inverts, so Populate receives
        // false.
        songDataProperty = new ObservedProperty<SongModel>(() => PopulateSong(true, true));

        var scoringHandler = ScoringHandler.Instance;

        // Shows song stats on the song overview when player leaves the song via stats
        // and also when the completion of the latest available song happens to be loaded on the song overview.
        Observable.Merge(MainGameplayController.MainGameplayExited.Select(_ =>
            ViewMode == OverviewMode.EndScreen &&
            (scoringHandler.WasSongPlayedTillTheEnd
            || scoringHandler.WasSongExitedDueToFailing
            || scoringHandler.AreCurrentRecordsDummyOnes)),
            isLoaded.WhereTrue().Take(1).Select(_ => false)
            ).Subscribe(show =>
            {
                PopulateStars(show);
            }).AddTo(this);

        // Retrying passes firstRound false, so a failed retry waits one second before showing the
        // failure panel.
        retryButton.onClick.AddListener(() => Reload(false));
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        songDataProperty.Value = null;
    }

    public override void Initialize(Mission task)
    {
        // The mission is cast to a song and shown in Task mode with no part index.
        Initialize((Privaren.Models.Song)task, OverviewMode.Task);
    }

    public void Initialize(Privaren.Models.Song task, OverviewMode viewMode, UniRx.IObserver<SongAndScoreRecord> onCompleteAndUpdated = null, int? minRequiredStarCount = null)
    {
        base.Initialize(task);

        Initialize(task.SongData, viewMode, null, onCompleteAndUpdated, minRequiredStarCount);
    }

    public virtual void Initialize(SongModel songData, OverviewMode viewMode, int? partIndex = null, UniRx.IObserver<SongAndScoreRecord> onCompleteAndUpdated = null, int? minRequiredStarCount = null)
    {
        // Repeating the same song, part and mode does nothing, and the observer passed in is then
        // never notified.
        if (SongData == songData && PartIndex == partIndex && ViewMode == viewMode)
        {
            return;
        }

        SongAndScore = SongLoader.GetSongAndScoreRecord(songData);
        songDataProperty.Value = songData;
        ViewMode = viewMode;
        PartIndex = partIndex;
        this.minRequiredStarCount = minRequiredStarCount;

        // A record found at this point lets the panel skip the network fetch.
        isLoaded.Value = SongAndScore != null;

        // Called before the record check, so Populate's base part is drawn even while loading,
        // because Populate returns after the base call when there is no record.
        Populate(false);

        if (isLoaded.Value)
        {
            // animate false here means Populate runs with animation on.
            PopulateSong(true, false);

            if (onCompleteAndUpdated != null)
            {
                onCompleteAndUpdated.OnNext(songAndScore);
                onCompleteAndUpdated.OnCompleted();
            }

            return;
        }

        // firstRound true makes a failure show the failure panel at once.
        Reload(true, onCompleteAndUpdated);
    }

    public void InitializePartAnnotation(string annotation, Func<IList<SongPartItem>, SongPartItem> filterFunction, Color? buttonColor = null)
    {
        SongPartList.Annotate(annotation, filterFunction, buttonColor);
    }

    public void ClearPartAnnotation()
    {
        SongPartList.Deannotate();
    }

    protected override void Populate(bool animate)
    {
        if (SongData == null)
        {
            return;
        }

        base.Populate(animate);

        if (SongAndScore == null)
        {
            return;
        }

        // Moving the badge to the last sibling makes Unity UI draw it above the other children.
        if (ShouldShowGoldBadge())
        {
            ExtraGoldBadge.SetActive(true);
            ExtraGoldBadge.transform.SetAsLastSibling();
        }
        else
        {
            ExtraGoldBadge.SetActive(false);
        }
    }

    private void Reload(bool firstRound, UniRx.IObserver<SongAndScoreRecord> onCompleteAndUpdated = null)
    {
        LoadingIndicator.Show();
        LoadingFailed.Hide();
        Content.Hide();

        chordTrainerData = null;

        // Captured so a response that arrives after Initialize switched to another song is
        // ignored, both on success and on failure.
        var requestedSong = SongData;
        var request = SongLoader.FetchSongAndScore(SongData, null);

        request.Subscribe(
            songAndScore =>
            {
                if (SongData != requestedSong)
                {
                    return;
                }

                SongAndScore = songAndScore;
                // A record that arrives here leaves isLoaded true from now on, which fires Loaded
                // and the first star population.
                isLoaded.Value = true;
                this.PopulateSong(true, false);

                if (onCompleteAndUpdated != null)
                {
                    onCompleteAndUpdated.OnNext(this.songAndScore);
                    onCompleteAndUpdated.OnCompleted();
                }
            },
            ex =>
            {
                var failAction = new Action(() =>
                {
                    if (SongData != requestedSong)
                    {
                        return;
                    }

                    SongAndScore = null;
                    this.PopulateSong(false, false);
                });

                // Only the first load fails at once; a retry waits one second before showing the
                // failure panel.
                if (firstRound)
                {
                    failAction();
                }
                else
                {
                    // On reload we give a bit of extra time to retry so does not instantly fail.
                    Observable.Timer(TimeSpan.FromSeconds(1))
                        .Subscribe(_ => failAction())
                        .AddTo(this);
                }

                // The observer gets the error immediately, even when the failure panel is delayed
                // or the song has since changed.
                if (onCompleteAndUpdated != null)
                {
                    onCompleteAndUpdated.OnError(ex);
                }
            }).AddTo(this);
    }

    private void PopulateStars(bool animate)
    {
        // The last argument plays the part the player picks, and records whether a guided-lesson
        // stage was running when play started.
        SongPartList.Initialize(
            SongData,
            SongAndScore,
            Locked,
            PartIndex,
            ViewMode == OverviewMode.EndScreen,
            animate,
            minRequiredStarCount,
            part => PlaySong(new PlayArguments
            {
                Part = part,
                WasStartedFromGuidedLesson = guidedLessonState.IsStageRunning
            }));
    }

    private bool ShouldShowGoldBadge()
    {
        // The configuration flag turns the badge off entirely. For a task the badge needs four
        // stars and no running guided-lesson stage; otherwise it follows whether every part has
        // gold stars.
        if (GlobalConfiguration.Instance.SongOverviewAndEndMenu)
        {
            return false;
        }

        if (Task != null)
        {
            return false == guidedLessonState.IsStageRunning && Task.Stars == 4;
        }

        return SongPartList.GoldStarsInAllParts;
    }

    protected void PopulateSong(bool refreshSucceded, bool animate = false)
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null, which
        // guards callbacks that arrive after destruction.
        if (this == null)
        {
            return;
        }

        LoadingIndicator.Hide();

        if (refreshSucceded)
        {
            Content.Show();
            // The flag is inverted, so PopulateSong(true, false) animates and PopulateSong(true,
            // true) does not.
            Populate(!animate);
        }
        else
        {
            LoadingFailed.Show();
        }
    }

    public bool IsChordTrainerAvailable()
    {
        // Reads songAndScore.Song, so it needs a loaded record. Calling it also stores
        // chordTrainerData for the play path.
        if (false == SongDataContentTypes.CanPlayInChordTrainer(songAndScore.Song))
        {
            return false;
        }

        chordTrainerData = ChordTrainerHandler.LoadFullScoreData(songAndScore);

        return chordTrainerData != null;
    }

    protected override void Play()
    {
        PlayWithChordTrainerIfAvailable();
    }

    public void PlayWithChordTrainerIfAvailable()
    {
        // Play stops when the end-of-lesson paywall is shown.
        if (LegacySingleton<LessonPaywall>.Instance.ShowEndLessonPaywall())
        {
            return;
        }

        var songData = new PlayArguments
        {
            WasStartedFromGuidedLesson = guidedLessonState.IsStageRunning
        };
        if (IsChordTrainerAvailable())
        {
            // The chord trainer receives PlaySong as its continuation, so the song starts after
            // the trainer finishes its part.
            ChordTrainerHandler.InitiateChordTrainer(chordTrainerData, () => PlaySong(songData), ChordTrainerAnalytics.Origin.SongOverview);
        }
        else
        {
            PlaySong(songData);
        }
    }

    public void PlaySong(PlayArguments songData)
    {
        // Tasks go through the premium and genre handler; songs without a task go through the
        // licensed song handler. Both report back to OnLicensedPremiumSelected.
        if (Task != null)
        {
            PremiumAndGenreHandler.HandleShowLicensedSongIfLicensedAsync(Task, songData, (show) => OnLicensedPremiumSelected(show, songData));
        }
        else
        {
            LicensedSongHandler.HandleShowLicensedSongIfLicensedAsync(SongData, songData, (show) => OnLicensedPremiumSelected(show, songData));
        }
    }

    private void OnLicensedPremiumSelected(bool tryPlay, PlayArguments songData)
    {
        // Redirects to genre selection only when the player declined and the subscription lacks
        // licensed content; otherwise nothing more happens here.
        if (!tryPlay && false == LegacySingleton<PremiumInfo>.Instance.Current.Subscription.LicensedContent)
        {
            GoToSongSelection(songData);
        }
    }

    private void GoToSongSelection(PlayArguments songData)
    {
        string buttonText = string.Empty;
        PremiumSubscriptionInfo subscriptionInfo = LegacySingleton<PremiumInfo>.Instance.Current.Subscription;

        // The button reads "Upgrade" for past buyers, "Subscribe" once a free trial has started,
        // and "Start free trial" otherwise.
        if (subscriptionInfo.SubscriptionEverPurchased())
        {
            buttonText = "Upgrade";
        }
        else
        {
            buttonText = subscriptionInfo.FreeTrialStarted ? "Subscribe" : "Start free trial";
        }

        // The genre the player picks comes back through OnSongSelected with the same play
        // arguments.
        GenreSelectionMenuPage.Show((Task as Privaren.Models.Song).GetGenreStatesForFreeUser(GenreSelectionMenuPage.GenresForFreeUser), selectedGenre => OnSongSelected(selectedGenre, songData), buttonText, false);
    }

    private void OnSongSelected(Genre? genre, PlayArguments songData)
    {
        if (this == null || gameObject == null)
        {
            return;
        }

        // A null genre means the selection was dismissed, so nothing happens.
        if (genre.HasValue)
        {
            GenreMemory.Genre = genre.Value;

            var analyticsPremiumContext = GoogleAnalyticsEvent.PremiumContext.Unlock;
            if (Task != null)
            {
                (Task as Privaren.Models.Song).SetGenreForSong(genre.Value);
                analyticsPremiumContext = GoogleAnalyticsEvent.PremiumContext.UnlockFromMission;
            }

            // A non-free genre without licensed content opens the licensed premium page; a free
            // genre, or a subscription that includes licensed content, plays straight away.
            if (genre.Value != Genre.Free && !LegacySingleton<PremiumInfo>.Instance.Current.Subscription.LicensedContent)
            {
                System.Action<bool> onPremiumCloseAction = ((freeTrialStarted) => OnPremiumWindowCloseAfterSongSelection(freeTrialStarted, songData));
                LicensedPremiumMenuPage.Show(onPremiumCloseAction, null, null, null, "LicensedSongInSongSelection", analyticsPremiumContext);
            }
            else
            {
                PlaySong(songData);
            }
        }
    }

    private void OnPremiumWindowCloseAfterSongSelection(bool haveSubscription, PlayArguments songData)
    {
        if (this == null || gameObject == null)
        {
            return;
        }
        // The action label and analytics context record whether the unlock came from a mission or
        // from search.
        string action = "UnlockFromSearch";
        var analyticsPremiumContext = GoogleAnalyticsEvent.PremiumContext.Unlock;
        if (Task != null)
        {
            action = "UnlockFromMission";
            analyticsPremiumContext = GoogleAnalyticsEvent.PremiumContext.UnlockFromMission;
        }

        // With licensed content the song plays. A subscription without it reopens the licensed
        // page, and no subscription returns to genre selection, which can repeat until the player
        // plays or dismisses.
        if (haveSubscription && LegacySingleton<PremiumInfo>.Instance.Current.Subscription.LicensedContent)
        {
            PlaySong(songData);
        }
        else if (haveSubscription)
        {
            System.Action<bool> onPremiumCloseAction = ((freeTrialStarted) => OnLicensedPremiumSelected(freeTrialStarted, songData));
            LicensedPremiumMenuPage.Show(onPremiumCloseAction, null, null, null, action, analyticsPremiumContext);
        }
        else
        {
            GoToSongSelection(songData);
        }
    }
}
