/*
 * Shows a song either before play (overview) or after a play (outcome). It fills in the song
 * overview, the score and leaderboard widgets, the call-to-action buttons, the extras menu, the
 * weekly challenge styling and the activity-goal dial. Each static Show method creates the page,
 * sets Mode, clears the previous showing's subscriptions, runs Initialize and then Open. Open
 * loads the song overview asynchronously, and only once it reports Loaded are the suggestion
 * manager, buttons, feedback and extras built. In outcome mode a queue of follow-up popups is
 * prepared and runs on back press or before certain actions. Button clicks report analytics and
 * then go through DispatchAction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Privaren.Models;
using Zenject;

/// <summary>
/// Opened through the static ShowOverview and ShowOutcome methods and closed through Hide.
/// Per-showing subscriptions live in stateDisposables, while recorder subscriptions made in
/// Initialize live as long as the component.
/// </summary>
public class SongOverviewAndEndMenuPage : AnimatedMenuPage<SongOverviewAndEndMenuPage> {
    private static readonly YLog Log = new YLog(nameof(SongOverviewAndEndMenuPage));

    /// <summary>
    /// Seconds during which further key presses are ignored after one is handled; HandleKeyPress
    /// uses it.
    /// </summary>
    private const float KeyPressDelay = 0.5f;

    [SerializeField] private Text title;
    [SerializeField] private Text artist;
    [SerializeField] private Text playNotAvailableLabel;

    [SerializeField] private SongOverviewBase overviewPrefab;
    [SerializeField] private ScoreWidget scoreWidgetPrefab;
    [SerializeField] private LeaderboardWidget leaderboardWidgetPrefab;

    [SerializeField] private LayoutGroup widgetsLayout;
    [SerializeField] private Button widgetsButton;
    [SerializeField] private RectTransform bottomButtonsRoot;

    [SerializeField] private SongActionSuggestionButton primaryActionButton;
    [SerializeField] private SongActionSuggestionButton secondaryActionButtonLeft;
    [SerializeField] private SongActionSuggestionButton secondaryActionButtonRight;
    [SerializeField] private SongActionSuggestionButton preliminaryActionButton;

    [SerializeField] private PublicProfileAccessControl ownerButton;
    [SerializeField] private FavoriteButton favoriteButton;
    [SerializeField] private ExtrasButton extrasButton;
    [SerializeField] private WideRatingDisplay ratingDisplay;

    [Header("Weekly Challenge Specifics")]
    [SerializeField] private ChallengeBackground challengeBackground;
    [SerializeField] private ChallengeColoring challengeColoring;

    [Header("Activity Goal")]
    [SerializeField] private RectTransform activityGoalDialWrapper;
    [SerializeField] private ProfileActivityGoalDial activityGoalDialPrefab;

    /// <summary>
    /// Created lazily by InitializeOverview on the first showing and reused by later showings.
    /// </summary>
    private SongOverviewBase songOverviewInstance;
    private ProfileActivityGoalDial activityGoalDialInstance;

    [SuppressMessage("ReSharper", "PrivateFieldCanBeConvertedToLocalVariable")]
    private ScoreWidget scoreWidgetInstance;

    [SuppressMessage("ReSharper", "PrivateFieldCanBeConvertedToLocalVariable")]
    private LeaderboardWidget leaderboardWidgetInstance;

    private CallToActionSuggestionManager suggestionManager;
    /// <summary>
    /// Item1 feeds the primary button, and Item2 and Item3 feed the two secondary buttons. It stays
    /// null until the overview has loaded and the suggestion manager has produced it.
    /// </summary>
    private UniRx.Tuple<CallToActionSuggestion, CallToActionSuggestion, CallToActionSuggestion> callToAction;
    private bool isRatingEnabled;
    private bool canSuggestVideoRecording;
    /// <summary>
    /// Kept current by the recorder subscription in Initialize and read when the outcome suggestion
    /// manager is built.
    /// </summary>
    private bool isVideoRecordingInProgress;

    [SuppressMessage("ReSharper", "PrivateFieldCanBeConvertedToLocalVariable")]
    private IDisposable feedbackHelper;
    private TimePlayedManager playtimeManager;
    private GameplayRecorder gameplayRecorder;
    private GuidedLessonState guidedLessonState;
    private ProfileManager profileManager;

    private Privaren.Models.TaskData songTask;
    private SimpleSongData songData;
    private SongAndScore songAndScore;

    public enum PageMode { Overview, Outcome }
    public PageMode Mode { get; private set; }

    private bool isInitialized;
    /// <summary>
    /// Null means the whole song was played. It keys the highscore lookup, blocks rating for tasks,
    /// and is incremented by PlayNextPart.
    /// </summary>
    private int? playedSongPartIndex;
    private bool isTaskAndStartedIncomplete;
    private bool didPlayerFail;

    /// <summary>
    /// Only outcome mode has a score to show; overview mode yields null, which is passed on to the
    /// score widget.
    /// </summary>
    private int? Score {
        get {
            if (Mode == PageMode.Outcome) {
                return ScoringHandler.Instance.GetLatestTotalScore();
            }

            return null;
        }
    }
    /// <summary>
    /// Gives widgets time to animate per scored record. For example, 3 records give 0.7 + 3 × 0.6 =
    /// 2.5 seconds. The widgets, the dial and the feedback helper all offset their start by this
    /// value.
    /// </summary>
    private TimeSpan AnimationWaitTime {
        get {
            if (Mode == PageMode.Outcome) {
                int recordCount = ScoringHandler.Instance.CurrentSongRecords.Count;
                return TimeSpan.FromSeconds(0.7f + recordCount * 0.6f);
            }

            return TimeSpan.Zero;
        }
    }
    private string AnalyticsSource => Mode == PageMode.Overview ? "New Song Overview Screen" : "New Song End Screen";

    /// <summary>
    /// Cleared at the start of every showing and on destroy, so subscriptions from an earlier
    /// showing don't write into the current one.
    /// </summary>
    private readonly CompositeDisposable stateDisposables = new CompositeDisposable();
    /// <summary>
    /// Filled only in outcome mode; Clear empties it, so in overview mode executing it does
    /// nothing. Back press and play, master, record and generic continue actions run it first.
    /// </summary>
    private readonly RxActionQueue exitActionQueue = new RxActionQueue();

    /// <summary>
    /// Replaced in Initialize by a property derived from the recorder status; until then this
    /// initial instance holds null.
    /// </summary>
    ReactiveProperty<CallToActionSuggestion> preliminaryActionSuggestion = new ReactiveProperty<CallToActionSuggestion>();

    public static void ShowOverview(TaskData task) {
        CreateInstance().ShowInstanceAsOverview(task);
    }

    public static void ShowOverview(SimpleSongData song, string originPlayExtra) {
        CreateInstance().ShowInstanceAsOverview(song, originPlayExtra);
    }

    public static void ShowOutcome(SimpleSongData song, int? playedSongPartIndex, bool isTaskAndStartedIncomplete = false) {
        CreateInstance().ShowInstanceAsOutcome(song, playedSongPartIndex, isTaskAndStartedIncomplete);
    }

    /// <summary>
    /// Does nothing when no page instance exists.
    /// </summary>
    public static void Hide() {
        if (Instance == null)
            return;

        Instance.Close();
    }

    /// <summary>
    /// Setting a mission also marks it as pending. Close reports a pending mission to
    /// MissionManager as not suggested, and the TakeSkillTest action consumes it as suggested.
    /// </summary>
    public Mission SuggestedSkillTestMission {
        get {
            return suggestedSkillTestMission;
        }

        set {
            suggestedSkillTestMission = value;
            shouldSuggestSkillTestMission = true;
        }
    }
    Mission suggestedSkillTestMission;
    bool shouldSuggestSkillTestMission = false;

    /// <summary>
    /// After the base handling, the outcome follow-up popups run in their queued order.
    /// </summary>
    public override void OnBackPressed() {
        base.OnBackPressed();
        exitActionQueue.Execute();
    }

    /// <summary>
    /// Set to true on enable and cleared for KeyPressDelay seconds after each handled key.
    /// </summary>
    bool shouldHandleKeyPress = false;
    void OnEnable() {
        shouldHandleKeyPress = true;
    }
    /// <summary>
    /// Disposes the feedback helper created for this showing, so it does not outlive the visible
    /// page.
    /// </summary>
    void OnDisable() {
        feedbackHelper.SafeDispose();
    }

    /// <summary>
    /// Zenject injects these services; Initialize and DispatchAction use them, so injection must
    /// happen before the page is shown.
    /// </summary>
    [Inject]
    public void InjectDependencies(TimePlayedManager playtimeManager, GameplayRecorder gameplayRecorder, GuidedLessonState guidedLessonState, ProfileManager profileManager) {
        this.playtimeManager = playtimeManager;
        this.gameplayRecorder = gameplayRecorder;
        this.guidedLessonState = guidedLessonState;
        this.profileManager = profileManager;
    }

    /// <summary>
    /// Keeps the task so that the title, overview setup, analytics parameters and extras menu use
    /// the task variants.
    /// </summary>
    private void ShowInstanceAsOverview(TaskData task) {
        songTask = task;
        ShowInstanceAsOverview(songTask.SongData, null);
    }

    /// <summary>
    /// Mode is set first because Open and the Initialize* helpers branch on it.
    /// </summary>
    private void ShowInstanceAsOverview(SimpleSongData song, string originPlayExtra) {
        Mode = PageMode.Overview;

        Clear();
        Initialize(song);
        Open();
    }

    private void ShowInstanceAsOutcome(SimpleSongData song, int? playedSongPartIndex, bool isTaskAndStartedIncomplete) {
        Mode = PageMode.Outcome;

        this.playedSongPartIndex = playedSongPartIndex;
        this.isTaskAndStartedIncomplete = isTaskAndStartedIncomplete;
        // Captured before Open because the rating eligibility and the performance feedback helper
        // both depend on it.
        didPlayerFail = ScoringHandler.Instance.PlayerFailedInSong();

        Clear();
        Initialize(song);

        // Each step completes only when its popup is no longer visible, so the popups appear one
        // after another. Defer postpones the decayed-level check until its turn comes.
        exitActionQueue.Enqueue(
            TryCongratulatingActivityGoalCompletion(),
            TryAskingForSongRating(),
            Observable.Defer(() => {
                SkillLevelDecay.EnqueueDecayedLevels(profileManager.CurrentInstrument);
                return MenuPage<LevelUpPopup>.Visible.WhereFalse().Take(1);
            }),
            TryAskingForAppRating()
        );

        Open();

        // The first value from MainGameplayExited is skipped. On each later one, a recording that
        // is still running is stopped the same way the stop button does.
        stateDisposables.Add(
            MainGameplayController.MainGameplayExited.Skip(1).Subscribe(_ => {
                if (gameplayRecorder.Status.Value == RecordingState.Recording) {
                    DispatchAction(CallToActionSuggestion.StopRecording);
                }
            })
        );
    }

    override protected void Open() {
        base.Open();

        // With a task, the title comes from the task's song data; otherwise it comes from
        // songData.
        title.text = songTask != null ? songTask.SongData.Title : songData.Title;
        // Licensed songs get a small rich-text prefix before the artist name, and other songs show
        // the name alone.
        artist.text = string.Format(songData.SongMeta.IsLicensed ? "<size=21>MADE FAMOUS BY</size> {0}" : "{0}", songData.Artist);

        bool songHasAtLeastOneChordChartDifficulty = ChordChartUtility.CountDifficulties(songData) > 0;
        // Non-task songs can always be rated. A task song can be rated only when the whole song
        // was played and the player either did not fail or the song has at least one chord chart
        // difficulty. For example, a task where only part 2 was played gives false.
        isRatingEnabled = songTask == null || (!playedSongPartIndex.HasValue && (!didPlayerFail || songHasAtLeastOneChordChartDifficulty));

        ownerButton.Initialize(songData.OwnerData, ProfileAccessOrigin.SongDetails, null);

        // Making sure that we asynchronously load the song and score first before adding the rest 
        stateDisposables.Add(
            InitializeOverview().Take(1).Subscribe(loadedSongAndScore => {
                // The order matters here: the suggestion manager needs songAndScore, the buttons
                // need callToAction, and the feedback helper reads callToAction.Item1.
                songAndScore = loadedSongAndScore;
                InitializeSuggestionManager();
                callToAction = suggestionManager.GetCallToAction();

                InitializeButtons();
                InitializeFeedbackHelper();
                InitializeExtras();
            })
        );

        // These parts need only songData, so they start right away without waiting for the
        // overview to load.
        InitializeChallenge();
        InitializeWidgets();
        InitializeActivityGoalDial();

        {
            // Both locals are captured by the subscription below and are fresh for each Open call.
            bool isScrolled = false;
            Tween tween = null;
            // Because of CombineLatest, nothing happens until the overview has emitted Loaded.
            // After that, it emits true whenever a preliminary suggestion other than None is
            // present.
            stateDisposables.Add(
                Observable.CombineLatest(preliminaryActionSuggestion, songOverviewInstance.Loaded, 
                (the_callToAction, _) => 
                    the_callToAction != null && 
                    the_callToAction != CallToActionSuggestion.None
                ).Subscribe( suggestPreliminaryAction => {
                    // Skips the animation when the buttons are already in the requested position.
                    if( suggestPreliminaryAction == isScrolled ) {
                        return;
                    }

                    // Killing the running tween keeps two tweens from driving the same anchor at
                    // once.
                    if(tween != null) {
                        tween.Kill();
                    }
                    // Slides the bottom buttons up by their own height to reveal the preliminary
                    // button, or back to 0 to hide it, over 0.5 seconds.
                    tween = bottomButtonsRoot.DOAnchorPosY(suggestPreliminaryAction ? bottomButtonsRoot.GetHeight() : 0, 0.5f).SetEase(Ease.OutQuart );
                    isScrolled = suggestPreliminaryAction;
                })
            );
        }
    }

    /// <summary>
    /// The 'r' key triggers PlayAgain only in outcome mode and only outside the KeyPressDelay
    /// window.
    /// </summary>
    public override void OnKeyPressed(string pressedKeys) {
        if (!shouldHandleKeyPress)
            return;

        if(Mode != PageMode.Outcome) {
            return;
        }

        if(pressedKeys.Contains('r')) {
            HandleKeyPress(()=> DispatchAction(CallToActionSuggestion.PlayAgain));
        }
    }

    public void OnLeaderboardClicked() {
        LeaderboardMenuPage.Show(songData);
    }

    /// <summary>
    /// If a skill test mission was set but not acted on, the manager is told it was not suggested
    /// before the page closes.
    /// </summary>
    override protected void Close() {
        if(shouldSuggestSkillTestMission) {
            MissionManager.ShouldMissionBeSuggested(SuggestedSkillTestMission, false);
            shouldSuggestSkillTestMission = false;
        }

        base.Close();
    }

    override protected void OnDestroy() {
        base.OnDestroy();
        stateDisposables.Clear();
    }

    void Clear() {
        stateDisposables.Clear();
        exitActionQueue.Clear();
    }

    /// <summary>
    /// Guarded by isInitialized, so songData, canSuggestVideoRecording and the recorder
    /// subscriptions are set only on the first call for this component.
    /// </summary>
    void Initialize(SimpleSongData song) {
        if (isInitialized) {
            return;
        }

        songData = song;

        canSuggestVideoRecording = gameplayRecorder.ShouldDisplayRecordOptionForSong(songData);

        // AddTo(this) ties this subscription to the component's lifetime rather than to
        // stateDisposables.
        gameplayRecorder
            .Status
            .Subscribe(status => {
                isVideoRecordingInProgress = status == RecordingState.Recording;
            })
            .AddTo(this);

        // Maps the recorder status to a preliminary suggestion: StopRecording while recording and
        // None otherwise. Open animates the bottom buttons from this property.
        preliminaryActionSuggestion = gameplayRecorder
            .Status
            .Select(status => (status == RecordingState.Recording) ? CallToActionSuggestion.StopRecording : CallToActionSuggestion.None)
            .ToReactiveProperty();

        preliminaryActionSuggestion.Subscribe( the_preliminaryActionSuggestion => {
            preliminaryActionButton.Initialize(the_preliminaryActionSuggestion, OnActionSuggestionButtonClicked, false);
        } ).AddTo(this);

        // A click resets the suggestion to None, which slides the buttons back. The click is also
        // dispatched through OnActionSuggestionButtonClicked, which the button was initialized
        // with.
        preliminaryActionButton.OnPointerClickAsObservable().Subscribe( _ => {
            preliminaryActionSuggestion.Value = CallToActionSuggestion.None;
        }).AddTo(this);

        isInitialized = true;
    }

    void OnActionSuggestionButtonClicked(CallToActionSuggestion callToAction) {
        // The analytics context is the comma-joined labels of every suggestion in the current
        // call-to-action whose type is not None.
        string context = string.Join(",", CallToActionSuggestionManager.GetSuggestions(this.callToAction).Where(x => x.Type != CallToActionType.None).Select(x => x.Label).ToArray());
        OnActionButtonClicked(callToAction, context);
        DispatchAction(callToAction);
    }

    /// <summary>
    /// The suggestion label is the event name. Task and mission ids are added only when they are
    /// present.
    /// </summary>
    void OnActionButtonClicked(CallToActionSuggestion callToAction, string context) {
        var parameters = new Dictionary<string, object> {
            { "Song Id", songData.SongId },
            { "Source", AnalyticsSource },
            { "Context", context }
        };
        if (songTask != null) {
            parameters["Task Id"] = songTask.Id;
            if (songTask.ParentMission != null) {
                parameters["Mission Id"] = songTask.ParentMission.Id;
            }
        }

        AnalyticsReporter.ReportEvent(callToAction.Label, parameters);
    }

    /// <summary>
    /// Builds a fresh queue for each action and runs it at the end. The outcome exit steps go ahead
    /// of playing unless a guided lesson stage is running.
    /// </summary>
    void DispatchAction(CallToActionSuggestion callToAction) {
        var queue = new RxActionQueue();
        switch (callToAction.Type) {
            case CallToActionType.Play:
                if (!guidedLessonState.IsStageRunning) {
                    queue.Enqueue(exitActionQueue);
                }
                // Only the plain Play suggestion with no part index goes through the chord trainer
                // path; every other play passes the played part along.
                if (callToAction == CallToActionSuggestion.Play && !playedSongPartIndex.HasValue) {
                    // play with chord trainer when applicable
                    queue.Enqueue(songOverviewInstance.PlayWithChordTrainerIfAvailable);
                } else {
                    queue.Enqueue(() => songOverviewInstance.PlaySong( new PlaySongOptions { Part = playedSongPartIndex}));
                }
                break;
            case CallToActionType.Practice:
                queue.Enqueue(() => songOverviewInstance.PlaySong(new PlaySongOptions { Part = playedSongPartIndex, StartInPracticeMode = true }));
                break;
            case CallToActionType.Master:
                if (!guidedLessonState.IsStageRunning) {
                    queue.Enqueue(exitActionQueue);
                }
                queue.Enqueue(() => SongActions.Play(songData, new PlaySongOptions { StartInMasteryMode = true }));
                break;
            case CallToActionType.Troubleshoot:
                queue.Enqueue(() => TroubleshootInputMenu.Show(null));
                break;
            case CallToActionType.Continue:
                // The part index is a nullable int, so the next part of part 1 is part 2. If no
                // part was played, null + 1 stays null and the whole song is played.
                if (callToAction == CallToActionSuggestion.PlayNextPart) {
                    queue.Enqueue(() => {
                        this.songOverviewInstance.PlaySong(new PlaySongOptions { Part = this.playedSongPartIndex + 1 }); 
                    });
                }// personalized lesson suggested and clicked
                else if (callToAction == CallToActionSuggestion.ContinuePersonalizedLesson) {
                    queue.Enqueue(Close);
                    queue.Enqueue(
                       Observable.Defer(() => {
                           SkillLevelDecay.EnqueueDecayedLevels(profileManager.CurrentInstrument);
                           return MenuPage<LevelUpPopup>.Visible.WhereFalse().Take(1);
                       })
                    );
                }
                // Anything else
                else {
                    // Generic continue runs the exit popups and then closes the page.
                    queue.Enqueue(exitActionQueue);
                    queue.Enqueue(Close);
                }
                break;
            case CallToActionType.TakeSkillTest:
                // Without extras there is no mission to open, so the error is logged and the page
                // just closes.
                if(callToAction.Extras == null) {
                    Log.Error("Expected Song Action Suggestion extras are missing.");
                    queue.Enqueue(Close);
                    break;
                }

                // Marks the mission as pending. The queued step clears the flag before calling
                // Close, so Close does not report it as unsuggested.
                SuggestedSkillTestMission = callToAction.Extras.Value.SkillTestMission;
                queue.Enqueue(() => {
                    if (shouldSuggestSkillTestMission) {
                        MissionManager.ShouldMissionBeSuggested(SuggestedSkillTestMission, true);
                        shouldSuggestSkillTestMission = false;
                    }

                    Close();
                    MissionMenuPage.Show(SuggestedSkillTestMission);
                });
                break;
            case CallToActionType.Record:
                // Unlike play and master, recording always runs the exit queue, regardless of the
                // guided lesson stage.
                queue.Enqueue(exitActionQueue);
                queue.Enqueue(() => songOverviewInstance.PlaySong(new PlaySongOptions { RecordingRequestCount = 1 }));
                break;
            case CallToActionType.StopRecording:
                // Returns before executing the queue when nothing is being recorded.
                if (gameplayRecorder.Status.Value != RecordingState.Recording)
                    return;
                gameplayRecorder.Session.WasStoppedByUserInput = true;
                gameplayRecorder.StopRecording();
                break;
        }
        queue.Execute();
    }

    /// <summary>
    /// Fetches weekly progress and shows the congratulation popup when completion should be
    /// announced and the setting allows it. The step then waits until that popup is not visible.
    /// </summary>
    UniRx.IObservable<bool> TryCongratulatingActivityGoalCompletion() {
        return WeeklyActivityGoalProgressTracker.GetProgress(true)
                .Do(progress => {
                    if (progress.ShouldNotifyCompletion && GameSettingsMenuPage.IsDailyGoalPopupEnabled.Value) {
                        DailyGoalCongratsPopup.Show(progress);
                    }
                })
                .DoOnError(exception => Log.Warning("An error ocurred while getting the daily goal: '{0}'.", exception.Message))
        .ContinueWith(
            MenuPage<DailyGoalCongratsPopup>.Visible
        ).WhereFalse().Take(1);
    }

    /// <summary>
    /// Defer matters because this is enqueued before Open sets isRatingEnabled; the flag is read
    /// only when the step runs.
    /// </summary>
    UniRx.IObservable<bool> TryAskingForSongRating() {
        return Observable.Defer(() => {
            if (isRatingEnabled) {
                SongRatingManager.GiveRatingSuggestion(songData, AnalyticsSource);
            }
            return MenuPage<RatingMenuPage>.Visible.WhereFalse().Take(1);
        });
    }

    /// <summary>
    /// Shows the app-rating gate only when RateGate allows it, then waits until that menu is not
    /// visible.
    /// </summary>
    UniRx.IObservable<bool> TryAskingForAppRating() {
        return Observable.Defer(() => {
            if (RateGate.ShouldBeShown()) {
                SimpleMenuPageBase<RateGateMenu>.Show();
            }

            return MenuPage<RateGateMenu>.Visible.WhereFalse().Take(1);
        });
    }

    /// <summary>
    /// The screen id depends on the mode, and a task initializes the overview differently from a
    /// plain song. The returned Loaded stream is what Open waits on, taking only its first value.
    /// </summary>
    UniRx.IObservable<SongAndScore> InitializeOverview() {
        return Observable.Defer(() => {
            if (songOverviewInstance == null) {
                songOverviewInstance = InstantiateExtensions.InstantiateAndPrepare<SongOverviewBase>(Content, overviewPrefab);
            }

            var type = Mode == PageMode.Overview ? SongOverviewBase.UniqueScreenId.TaskGeneratedOverviewScreen : SongOverviewBase.UniqueScreenId.TaskGeneratedOutcomeScreen;

            if (songTask == null) {
                songOverviewInstance.Initialize(songData, type, playedSongPartIndex);
            } else {
                songOverviewInstance.Initialize(songTask, type);
            }

            return songOverviewInstance.Loaded;
        });
    }

    /// <summary>
    /// The outcome manager also receives the scoring records, the correct-notes percentage, the
    /// recording state, the lesson state and the played part.
    /// </summary>
    void InitializeSuggestionManager() {
        switch (Mode) {
            case PageMode.Overview:
                suggestionManager = new OverviewSuggestionManager(songAndScore, canSuggestVideoRecording);
                break;
            case PageMode.Outcome:
                suggestionManager = new OutcomeSuggestionManager(songAndScore, playtimeManager.ShowFeedbackToUser.Value, ScoringHandler.Instance.CurrentSongRecords, ScoringHandler.Instance.CurrentSongCorrectNotesPercentage(), isVideoRecordingInProgress, canSuggestVideoRecording, guidedLessonState, playedSongPartIndex, isTaskAndStartedIncomplete);
                break;
        }
    }

    /// <summary>
    /// Runs only in outcome mode while the component is active. The start delay is
    /// AnimationWaitTime plus 1.4 seconds, or plus 1.75 seconds for a new highscore. For example, 3
    /// records and a new highscore give 2.5 + 1.75 = 4.25 seconds.
    /// </summary>
    void InitializeFeedbackHelper() {
        if (!isActiveAndEnabled) {
            return;
        }

        if (Mode != PageMode.Outcome) {
            return;
        }

        stateDisposables.Add(
            HighscoreProvider.GetHighscore(songData.SongId, playedSongPartIndex)
            .Subscribe(personalBest => {
                // A new highscore is a score strictly greater than the stored personal best, so
                // tying it does not count.
                bool isNewHighscore = Score.HasValue && Score.Value > personalBest;

                var help = new PerformanceFeedbackHelper(didPlayerFail, callToAction.Item1);
                help.Prepare();
                help.SetDelay(AnimationWaitTime + TimeSpan.FromSeconds((isNewHighscore ? 2.5f : 2f) * 0.7f));
                help.Start();
                feedbackHelper = help;
            })
        );
    }

    void InitializeButtons() {
        // Development mode bypasses the lock. A locked song shows the not-available label instead
        // of the bottom buttons.
        bool songLocked = songOverviewInstance.Locked && !PrivarenApi.DevelopmentMode;

        playNotAvailableLabel.gameObject.SetActive(songLocked);
        bottomButtonsRoot.gameObject.SetActive(!songLocked);

        if (songLocked)
            return;

        primaryActionButton.Initialize(callToAction.Item1, OnActionSuggestionButtonClicked, true);

        SongActionSuggestionButton left, right;
        // When the first secondary suggestion is a Continue, the two secondary buttons swap sides
        // so it appears on the right.
        if (callToAction.Item2.Type != CallToActionType.Continue) {
            left = secondaryActionButtonLeft;
            right = secondaryActionButtonRight;
        } else {
            left = secondaryActionButtonRight;
            right = secondaryActionButtonLeft;
        }

        left.Initialize(callToAction.Item2, OnActionSuggestionButtonClicked, false);
        right.Initialize(callToAction.Item3, OnActionSuggestionButtonClicked, false);

        favoriteButton.Initialize(songData.IsFavoriteSong, () => SongActions.ToggleFavorite(songData, AnalyticsSource));
    }

    void InitializeChallenge() {
        // Populate is called even when the song has no weekly challenge. The accent color is
        // applied only when a challenge exists.
        challengeBackground.Populate(songData.WeeklyChallenge);
        challengeColoring.Populate(songData.WeeklyChallenge);

        if (songData.WeeklyChallenge != null) {
            primaryActionButton.SetColor(songData.WeeklyChallenge.AccentColor);
        }
    }

    /// <summary>
    /// A dial kept from an earlier showing is shown again. Only outcome mode goes on to fetch
    /// progress.
    /// </summary>
    void InitializeActivityGoalDial() {
        if (activityGoalDialInstance != null) {
            activityGoalDialInstance.Show(immediate: false);
        }

        if (Mode == PageMode.Overview) {
            return;
        }

        stateDisposables.Add(
            WeeklyActivityGoalProgressTracker.GetProgress(true).Subscribe(progress => {
                // Reports how many times the daily goal was reached, only when that count is
                // positive.
                if (progress.TimesReached > 0) {
                    stateDisposables.Add(CKServicesForActivityGoal.IncrementCounters(new Dictionary<ActivityCounter, int> {
                        { ActivityCounter.DailyGoalReached, progress.TimesReached },
                    }).Subscribe());
                }

                // The dial is created or refreshed 0.3 seconds after the widget animations are
                // expected to finish.
                stateDisposables.Add(Observable.Timer(AnimationWaitTime + TimeSpan.FromSeconds(0.3f)).Subscribe(_ => {
                    if (activityGoalDialInstance == null) {
                        activityGoalDialInstance = InstantiateExtensions.InstantiateAndPrepare<ProfileActivityGoalDial>(activityGoalDialWrapper, activityGoalDialPrefab);
                    }

                    activityGoalDialInstance.Initialize(progress, OnDailyGoalDialClicked);
                }));
            },
            exception => Log.Warning("An error ocurred while getting the daily goal: '{0}'.", exception.Message))
        );
    }

    void OnDailyGoalDialClicked() {
        OriginTracker.FollowFromOrigin<ActivityProgressPage>(AnalyticsSource, "activity");
    }

    /// <summary>
    /// Rating sits between the collection and copy entries and is added only when isRatingEnabled
    /// is true.
    /// </summary>
    void InitializeExtras() {
        var extras = new List<ExtraAction> {
            ExtraAction.ViewChordChart,
            ExtraAction.AddToCollection,
        };

        if (isRatingEnabled) {
            extras.Add(ExtraAction.Rate);
        }

        extras.AddRange(new ExtraAction[] {
            ExtraAction.Copy,
            ExtraAction.GiveAsAssignment,
            ExtraAction.Report
        });

        extrasButton.Initialize(songAndScore, songTask, extras, AnalyticsSource);
    }

    /// <summary>
    /// The widgets button stays disabled until both the highscore and the leaderboard user ids have
    /// arrived. The score widget appears when a highscore exists or in outcome mode, and the
    /// leaderboard appears when any user id is returned.
    /// </summary>
    void InitializeWidgets() {
        widgetsButton.interactable = false;

        if (scoreWidgetInstance != null) {
            scoreWidgetInstance.Hide();
        }

        if (leaderboardWidgetInstance != null) {
            leaderboardWidgetInstance.Hide();
        }

        stateDisposables.Add(
            HighscoreProvider.GetHighscore(songData.SongId, playedSongPartIndex).CombineLatest(
                LeaderboardWidget.RetrieveScoresObservable(
                    songData.SongId, songData.Type == SimpleSongData.SongType.PrivarenWeeklyChallengeSong), 
                ( highscore, userIds ) => new { Highscore = highscore, UserIds = userIds }
            )
            .Subscribe( dat => {
                if (dat.Highscore > 0 || Mode == PageMode.Outcome) {
                    InitializeScoreWidget(dat.Highscore);
                }

                if (dat.UserIds.Count > 0) {
                    InitializeLeaderboardWidget(dat.UserIds);
                }

                widgetsButton.interactable = true;
            })
        );
    }

    /// <summary>
    /// Created lazily and reused; it receives the nullable Score, the stored highscore and the
    /// animation delay.
    /// </summary>
    void InitializeScoreWidget( int highscore ) {
        if (scoreWidgetInstance == null) {
            scoreWidgetInstance = InstantiateExtensions.InstantiateAndPrepare<ScoreWidget>(widgetsLayout, scoreWidgetPrefab);
        }

        scoreWidgetInstance.Initialize(Score, highscore, AnimationWaitTime);
    }

    /// <summary>
    /// When first created, the leaderboard widget is moved to the front of the widgets layout.
    /// </summary>
    void InitializeLeaderboardWidget( List<string> userIds ) {
        if (leaderboardWidgetInstance == null) {
            leaderboardWidgetInstance = InstantiateExtensions.InstantiateAndPrepare<LeaderboardWidget>(widgetsLayout, leaderboardWidgetPrefab);
            leaderboardWidgetInstance.transform.SetAsFirstSibling();
        }

        leaderboardWidgetInstance.Initialize(songData, AnimationWaitTime, userIds);
    }

    /// <summary>
    /// Blocks key handling before running the action, and re-enables it after KeyPressDelay
    /// seconds.
    /// </summary>
    void HandleKeyPress(Action action) {
        shouldHandleKeyPress = false;

        this.Delayed(KeyPressDelay, () => { shouldHandleKeyPress = true; });
        action();
    }
}
