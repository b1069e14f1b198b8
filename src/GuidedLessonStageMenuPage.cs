/*
 * Runs the stage menu of a guided daily lesson. It builds an overview widget for the stage's
 * latest task, shows the song header, score and call-to-action buttons, and moves the lesson on
 * once the task is done. Start, Feed and the error retry button all go through Build, which
 * creates the overview, waits for it to be ready and then calls Populate. Completion updates on
 * the task switch the page to Outcome mode and push into the refresh subject; Awake pairs each
 * push with an enable or a closed video before Refresh runs the overview's stored refresh action.
 * Subscriptions are split by lifetime into three CompositeDisposables: the page, the current task
 * and the current refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Privaren.Models;

public class GuidedLessonStageMenuPage : DailyLessonStageMenuPage<GuidedLessonStageMenuPage>
{
    [SerializeField]
    private SongOverview songOverviewPrefab;
    [SerializeField]
    private MinigameTaskUIBase miniGameOverviewPrefab;
    [SerializeField]
    private VideoTaskUIBase videoOverviewPrefab;
    [SerializeField]
    private SkillTestTaskUIBase skillTestOverviewPrefab;
    [SerializeField]
    private ScoreWidget scoreWidgetPrefab;

    [SerializeField]
    private RectTransform contentWrapper;
    [SerializeField]
    private RectTransform taskOverviewWrapper;
    [SerializeField]
    private RectTransform widgetWrapper;
    [SerializeField]
    private CanvasGroup contentWrapperCanvasGroup;
    [SerializeField]
    private CanvasGroup loadingIndicator;

    [SerializeField]
    private Text title;
    [SerializeField]
    private Text artist;

    [SerializeField]
    private PublicProfileAccessControl ownerButton;
    [SerializeField]
    private ExtrasButton extrasButton;
    [SerializeField]
    private FavoriteButton favoriteButton;

    [SerializeField]
    private CanvasGroup bottomButtonsCanvasGroup;
    [SerializeField]
    private SongActionSuggestionButton primaryActionButton;
    [SerializeField]
    private SongActionSuggestionButton secondaryActionButtonLeft;
    [SerializeField]
    private SongActionSuggestionButton secondaryActionButtonRight;

    [SerializeField]
    private CanvasGroup errorNotification;
    [SerializeField]
    private Button doOnErrorButton;

    private static readonly YLog Log = new YLog("GuidedLessonStageMenuPage");

    /// <summary>
    /// Holds the refresh pipeline built in Awake and is disposed only in OnDestroy.
    /// </summary>
    private readonly CompositeDisposable lifetimeDisposables = new CompositeDisposable();
    /// <summary>
    /// Cleared on every Feed. It holds the overview build, the completion-update subscription and
    /// the auto-continue timer, so none of them outlive the task they were made for.
    /// </summary>
    private readonly CompositeDisposable perTaskDisposables = new CompositeDisposable();
    /// <summary>
    /// Cleared at the start of every Refresh and every Feed. It holds the highscore fetch and the
    /// tooltip dismissal, which belong to a single outcome display.
    /// </summary>
    private readonly CompositeDisposable perRefreshDisposables = new CompositeDisposable();

    /// <summary>
    /// Signalled by Build whenever the latest task's completion updates; Awake turns each signal
    /// into a Refresh call.
    /// </summary>
    private readonly Subject<Unit> refresh = new Subject<Unit>();

    private ScoringHandler scoringHandler;
    /// <summary>
    /// Set by Build from the overview builder. Only song overviews supply one, so for other task
    /// types it is null and Refresh skips the call.
    /// </summary>
    private Action overviewRefreshHandler;

    /// <summary>
    /// Context-menu actions offered through the extras button for song tasks.
    /// </summary>
    private static readonly List<SongContextAction> SongContextualActions = new List<SongContextAction>()
        {
            SongContextAction.ViewChordChart,
            SongContextAction.AddToCollection,
            SongContextAction.Rate,
            SongContextAction.Copy,
            SongContextAction.GiveAsAssignment,
            SongContextAction.Report,
        };

    /// <summary>
    /// Overview after Populate and Outcome after a completion update. The suggester reads it
    /// through the lambda given in Awake, and OnEnable checks it.
    /// </summary>
    private SongOverviewAndEndMenuPage.DisplayMode displayMode;
    private TaskUI taskOverview;
    private ScoreWidget scoreWidget;
    private DailyLessonCallToActionSuggester suggestionManager;
    private OutcomeFeedbackHelper feedbackHelper;

    private RectTransform bottomButtonRoot;

    /// <summary>
    /// Resting position of the content wrapper, captured in Start. ShowContent slides the content
    /// up into this spot.
    /// </summary>
    private Vector2 targetContentWrapperAnchoredPos;

    private Tween controlsTween;
    private Tween loadingIndicatorTween;
    private Tween errorNotificationTween;
    private Sequence contentTweenSequence;

    /// <summary>
    /// Recomputed on each Refresh from the number of song records, so the score and audio feedback
    /// start after the per-record animations.
    /// </summary>
    private TimeSpan delayBeforeScoreAnimation = TimeSpan.Zero;
    private TimeSpan delayBeforeAudioFeedback = TimeSpan.Zero;

    private DailyLessonTaskCompletion InLessonCompletionForLatestTask
    {
        get { return DailyLesson.TaskRepository.GetCompletion(stage.LatestTask); }
    }

    private string AnalyticsSource
    {
        get { return string.Format("Guided Lesson {0}", stage.Key); }
    }

    protected override void Awake()
    {
        base.Awake();

        TaskUI.TaskPlayStartedEvent += OnTaskStarted;

        scoringHandler = ScoringHandler.Instance;
        // The suggester gets lambdas rather than values, so it always sees the current part
        // selection and display mode.
        suggestionManager = new DailyLessonCallToActionSuggester(() => EvaluationInput.Latest.Part.HasValue, () => displayMode);

        scoreWidget = widgetWrapper.InstantiateAndPrepare<ScoreWidget>(scoreWidgetPrefab, false);
        bottomButtonRoot = bottomButtonsCanvasGroup.transform as RectTransform;

        contentWrapperCanvasGroup.alpha = 0f;

        // Each cycle waits for one refresh signal and one enable or video-closed event, zips them,
        // and calls Refresh once. Repeat then resubscribes for the next cycle. Refresh requests
        // raised while the page is disabled therefore wait until it is enabled again or a video
        // closes.
        lifetimeDisposables.Add(refresh.Take(1).Zip(
            Observable.Merge(
                this.OnEnableAsObservable(),
                Observable.FromEvent<TutorialVideoTask>(
                    h => VideoTaskUI.OnVideoClosed += h,
                    h => VideoTaskUI.OnVideoClosed -= h).AsUnitObservable()).Take(1),
            (r, _) => Unit.Default).First().Repeat().Subscribe(_ => Refresh(true)));

        // The retry button fades the error out first, then shows the loading indicator and
        // rebuilds the overview. Populate runs only if the build completes.
        doOnErrorButton.onClick.AddListener(() =>
        {
            ShowErrorNotification(false, () =>
            {
                ShowLoadingIndicator(true);
                Build(Observer.Create<Unit>(_ => { }, Populate));
            });
        });
    }

    protected override IEnumerator Start()
    {
        // Waits for the end of the frame so layout has settled before the wrapper's anchored
        // position is captured as the slide-in target.
        yield return new WaitForEndOfFrame();

        targetContentWrapperAnchoredPos = contentWrapper.anchoredPosition;
        yield return new WaitForSeconds(0.5f);
        Build(Observer.Create<Unit>(_ => { }, Populate));
    }

    private void OnEnable()
    {
        stage.SaveScreenshot();

        // If the page comes back into view in Overview mode and the suggester says the stage
        // should move forward, the page leaves for the lesson instead of showing the menu.
        if (displayMode == SongOverviewAndEndMenuPage.DisplayMode.Overview &&
            suggestionManager.ShouldMoveForward)
        {
            ReturnToLesson();
        }
    }

    public override void OnSkipClicked()
    {
        OnActionSuggestionSelected(SongActionSuggestion.Skip);
    }

    /// <summary>
    /// Moves to the stage's next task. It drops every subscription and the feedback helper from the
    /// previous task, fades the content out, and then loads and builds the new overview. Populate
    /// runs on completion, and errors are only logged.
    /// </summary>
    protected override void Feed()
    {
        perTaskDisposables.Clear();
        perRefreshDisposables.Clear();
        Disposable.SafeDispose(ref feedbackHelper);

        ShowContent(false, () =>
        {
            ShowLoadingIndicator(true);
            perTaskDisposables.Add(FeedAsObservable().Subscribe(_ => { }, ex => Log.Error(ex.Message), Populate));
        });
    }

    protected override void Populate()
    {
        ShowLoadingIndicator(false);
        scoreWidget.Hide();

        // Song tasks get the full header with owner, favorite and extras. Any other task shows
        // only its title and hides those buttons.
        stage.LatestTask.Match((SongTask songTask) =>
        {
            PopulateSongHeaderFromTask(songTask);

            var owner = songTask.SongData.OwnerData;
            ownerButton.Initialize(owner == null ? null : new ContentOwnerData(owner.UserId, owner.Username, owner.IsProfilePrivate, owner.IsBondedToCurrentUser), Analytics.Source.GuidedLesson);
            // The favorite callback toggles the song and returns the new state, so the button can
            // show what was actually stored.
            favoriteButton.Initialize(songTask.SongData.IsFavoriteSong, () => { songTask.SongData.ToggleFavorite(); return songTask.SongData.IsFavoriteSong; });

            favoriteButton.gameObject.SetActive(true);
        }, task =>
        {
            title.text = task.Title;
            artist.text = string.Empty;

            ownerButton.gameObject.SetActive(false);
            extrasButton.gameObject.SetActive(false);
            favoriteButton.gameObject.SetActive(false);
        });

        // A freshly populated task always starts in Overview mode; the completion subscription in
        // Build switches it to Outcome.
        displayMode = SongOverviewAndEndMenuPage.DisplayMode.Overview;

        RefreshActionButtons();
        ShowContent(true);
        ShowControls(true);
    }

    protected override void Refresh(bool animate)
    {
        perRefreshDisposables.Clear();
        scoreWidget.Hide();

        // Example: with three song records the score animation waits 1.8 s, and audio feedback
        // waits 1.8 + 1.575 = 3.375 s.
        delayBeforeScoreAnimation = TimeSpan.FromSeconds(scoringHandler.CurrentSongRecords.Count * 0.6f);
        delayBeforeAudioFeedback = delayBeforeScoreAnimation + TimeSpan.FromSeconds(1.575f);

        // When the stage should move forward, the content stops taking input so only the bottom
        // call-to-action stays usable.
        contentWrapperCanvasGroup.interactable = contentWrapperCanvasGroup.blocksRaycasts = !suggestionManager.ShouldMoveForward;

        if (overviewRefreshHandler != null)
        {
            overviewRefreshHandler();
        }

        // Only non-song tasks continue on their own. Song tasks always get refreshed action
        // buttons, so the player chooses what to do next.
        if (!(stage.LatestTask is SongTask) && InLessonCompletionForLatestTask.IsCompleted)
        {
            // Hide controls & continue flow on completed non-song tasks
            ShowControls(false);
            // The timer is kept in perTaskDisposables, so a Feed started before it fires cancels
            // the automatic Continue.
            perTaskDisposables.Add(Observable.Timer(TimeSpan.FromSeconds(0.5)).Subscribe(_ => OnActionSuggestionSelected(SongActionSuggestion.Continue)));
        }
        else
        {
            RefreshActionButtons();
        }
    }

    protected override void EvalProgress(Task task, DailyLessonTaskCompletion completion)
    {
        // Override intentionally empty
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Kill(false) stops the tweens without completing them, so their OnComplete callbacks do
        // not run on a destroyed page.
        KillTween(ref contentTweenSequence);
        KillTween(ref controlsTween);
        KillTween(ref loadingIndicatorTween);
        KillTween(ref errorNotificationTween);

        lifetimeDisposables.Dispose();
        perTaskDisposables.Dispose();
        perRefreshDisposables.Dispose();
        Disposable.SafeDispose(ref feedbackHelper);

        // The event is static, so the handler must be removed, or the event keeps referencing this
        // destroyed page.
        TaskUI.TaskPlayStartedEvent -= OnTaskStarted;
    }

    private static void KillTween(ref Tween tween)
    {
        if (tween != null)
        {
            tween.Kill(false);
        }
    }

    private static void KillTween(ref Sequence sequence)
    {
        if (sequence != null)
        {
            sequence.Kill(false);
        }
    }

    private void OnDisable()
    {
        Disposable.SafeDispose(ref feedbackHelper);
    }

    /// <summary>
    /// Wraps the task update so Feed can chain Populate on completion. When UpdateTasks returns
    /// false, the page returns to the lesson and the observer is not signalled, so Populate does
    /// not run.
    /// </summary>
    private IObservable<Unit> FeedAsObservable()
    {
        return Observable.Create<Unit>(o =>
        {
            if (stage.UpdateTasks())
            {
                Build(o);
            }
            else
            {
                ReturnToLesson();
            }

            return Disposable.FromAction(() => { });
        });
    }

    /// <summary>
    /// Replaces the current overview with one for the latest task and signals the observer when it
    /// is ready. The overview is only emitted one frame later, at end of frame, and Take(1) limits
    /// the handler to a single run. On success the page starts listening for completion updates on
    /// the new task; on failure it swaps the loading indicator for the error notification and
    /// forwards the error.
    /// </summary>
    private void Build(IObserver<Unit> o)
    {
        if (taskOverview != null)
        {
            // Only one overview exists at a time, so the previous widget is destroyed before the
            // new one is made.
            Destroy(taskOverview.gameObject);
        }

        var builder = InstantiateAndPrepareTaskOverview(stage.LatestTask);

        perTaskDisposables.Add(builder.Item1.DelayFrame(1, FrameCountType.EndOfFrame).Take(1).Subscribe(task =>
        {
            taskOverview = task;
            perTaskDisposables.Add(InLessonCompletionForLatestTask.Updating.Subscribe(_ =>
            {
                displayMode = SongOverviewAndEndMenuPage.DisplayMode.Outcome;
                refresh.OnNext(Unit.Default);
            }));
            o.OnCompleted();
        }, ex =>
        {
            ShowLoadingIndicator(false);
            ShowErrorNotification(true);

            o.OnError(ex);
        }));

        // Stored straight away, before the delayed overview is emitted, so a later Refresh replays
        // the refresh action of the newest builder.
        overviewRefreshHandler = builder.Item2;
    }

    /// <summary>
    /// Chooses a widget by the task's runtime type and returns its readiness stream together with
    /// an optional refresh action. Minigame and action tasks share the minigame widget. Video and
    /// skill-test widgets have no refresh action, and any other task type throws
    /// NotSupportedException.
    /// </summary>
    private Tuple<IObservable<TaskUI>, Action> InstantiateAndPrepareTaskOverview(Task task)
    {
        var taskItem = default(Tuple<IObservable<TaskUI>, Action>);

        // Helper for widgets that are ready at once: it wraps the widget in a single-value
        // observable.
        Action<TaskUI, Action> assign = (o, f) => taskItem = Tuple.Create(Observable.Return(o), f);

        task.Match(
            (SongTask t) => taskItem = InstantiateAndPrepareSongOverview(t),
            (MinigameTask t) => taskItem = InstantiateAndPrepareMinigameOverview(t),
            (ActionTask t) => taskItem = InstantiateAndPrepareMinigameOverview(t),
            (TutorialVideoTask t) =>
            {
                var w = taskOverviewWrapper.InstantiateAndPrepare<VideoTaskUIBase>(videoOverviewPrefab, true);
                w.Initialize(t);
                assign(w, null);
            },
            (SkilltestMissionTask t) =>
            {
                var w = taskOverviewWrapper.InstantiateAndPrepare<SkillTestTaskUIBase>(skillTestOverviewPrefab, true);
                w.Initialize(t);
                assign(w, null);
            },
            other => { throw new NotSupportedException(string.Format("No instantiation selector matched the task: " + other.Type)); });

        return taskItem;
    }

    /// <summary>
    /// The widget is created at once, but Initialize runs only when the observable is subscribed.
    /// Readiness is signalled after the contextual-action result arrives, which also sets up the
    /// extras button. If initialization fails, the widget is destroyed before the error is
    /// forwarded.
    /// </summary>
    private Tuple<IObservable<TaskUI>, Action> InstantiateAndPrepareSongOverview(SongTask task)
    {
        var overview = taskOverviewWrapper.InstantiateAndPrepare<SongOverview>(songOverviewPrefab, true);

        return Tuple.Create<IObservable<TaskUI>, Action>(Observable.Create<TaskUI>(o =>
        {
            overview.Initialize(task, SongOverview.SongOverviewMode.NoDetails, Observer.Create<SongContextualActionResult>(result =>
            {
#pragma warning disable 618
                extrasButton.Initialize(result, task, SongContextualActions, AnalyticsSource);
#pragma warning restore 618
                extrasButton.gameObject.SetActive(true);
                o.OnNext(overview);
                o.OnCompleted();
            }, ex =>
            {
                Destroy(overview.gameObject);
                o.OnError(ex);
            }));

            return Disposable.FromAction(() => { });
        }), () =>
        {
            PopulateSongHeaderFromTask(task);
            RefreshScoreWidget(task);
            RefreshFeedbackHelper();

            if (suggestionManager.ShouldMoveForward)
            {
                // When the stage moves forward the last argument is fixed at 1. Otherwise it is 1
                // only if the task is completed in this lesson, and 0 if not.
                overview.Initialize(overview.SongData, SongOverview.SongOverviewMode.EndScreen, EvaluationInput.Latest.Part, null, 1);
            }
            else
            {
                // Initialize End screen overview w/ progress info
                overview.Initialize(
                    overview.SongData,
                    SongOverview.SongOverviewMode.EndScreen,
                    EvaluationInput.Latest.Part,
                    null,
                    InLessonCompletionForLatestTask.IsCompleted ? 1 : 0);

                if (stage.ShouldAnnotateStarRequirement)
                {
                    // The hint points at the first part with a known star count below 2. Parts
                    // with no star count are skipped, and the flag is cleared so the hint appears
                    // only once.
                    overview.InitializePartAnnotation(
                        string.Format("Try getting <b>2 stars / part</b> or more\nfor better learning results.\n<b>{0}</b> to replay <b>single part</b>.",
                            PlatformDefines.Mobile ? "Tap" : "Click"),
                        list => list.FirstOrDefault(item => item.StarCount.HasValue && item.StarCount.Value < 2));
                    stage.ShouldAnnotateStarRequirement = false;
                }
                else
                {
                    overview.ClearPartAnnotation();
                }
            }
        });
    }

    private Tuple<IObservable<TaskUI>, Action> InstantiateAndPrepareMinigameOverview(Task task)
    {
        var overview = taskOverviewWrapper.InstantiateAndPrepare<MinigameTaskUIBase>(miniGameOverviewPrefab, true);
        overview.Initialize(task);

        return Tuple.Create<IObservable<TaskUI>, Action>(Observable.Return<TaskUI>(overview), null);
    }

    /// <summary>
    /// Licensed songs get a "made famous by" prefix before the artist, unless the chosen genre is
    /// Classical.
    /// </summary>
    private void PopulateSongHeaderFromTask(SongTask task)
    {
        var metadataText = task.SongData.SongMeta.IsLicensed && GenrePreferences.Genre != Genre.Classical
            ? "<size=21>MADE FAMOUS BY</size> {0}"
            : "{0}";

        title.text = task.SongData.Title;
        artist.text = string.Format(metadataText, task.SongData.Artist);
    }

    /// <summary>
    /// The suggester returns three suggestions: primary, secondary left and secondary right. Only
    /// the primary button gets the true flag.
    /// </summary>
    private void RefreshActionButtons()
    {
        var actionButtonModel = suggestionManager.GetCallToAction();

        primaryActionButton.Initialize(actionButtonModel.Item1, OnActionSuggestionButtonClicked, true);
        secondaryActionButtonLeft.Initialize(actionButtonModel.Item2, OnActionSuggestionButtonClicked);
        secondaryActionButtonRight.Initialize(actionButtonModel.Item3, OnActionSuggestionButtonClicked);

        if (suggestionManager.ShouldMoveForward)
        {
            var tooltip = primaryActionButton.gameObject.Annotate(
                string.Format("<i>{0}</i> time is up!", stage.Title), color: Colors.Grey5);
            // The tooltip's dismissal is registered per refresh, so the next Refresh or Feed
            // removes it.
            perRefreshDisposables.Add(Disposable.FromAction(tooltip.Dismiss));
        }
    }

    private void RefreshScoreWidget(SongTask task)
    {
        // FetchHighscore reports through a callback, so it is wrapped in an observable. The
        // subscription sits in perRefreshDisposables, and its value feeds the score widget
        // together with the in-lesson latest score and the score delay.
        perRefreshDisposables.Add(Observable.Create<int>(o =>
            {
                ScoresHelper.FetchHighscore(task.SongData.SongId, null, o.OnNext);
                return Disposable.FromAction(() => { });
            })
            .Subscribe(totalScore => scoreWidget.Initialize(InLessonCompletionForLatestTask.LatestScore, totalScore, delayBeforeScoreAnimation)));
    }

    /// <summary>
    /// Replaces any earlier helper, so only one audio feedback is pending at a time.
    /// </summary>
    private void RefreshFeedbackHelper()
    {
        Disposable.SafeDispose(ref feedbackHelper);

        if (suggestionManager.ShouldMoveForward)
        {
            // Suppress audio feedback if the song is moved forward (= no progress)
            return;
        }

        // Feedback depends on whether the player failed the song and on the primary suggestion,
        // and it plays only after the delay set in Refresh.
        feedbackHelper = new OutcomeFeedbackHelper(scoringHandler.PlayerFailedInSong(), suggestionManager.GetCallToAction().Item1);
        feedbackHelper.WaitBeforePlayingAudioFeedback(delayBeforeAudioFeedback);
    }

    private void OnActionSuggestionButtonClicked(SongActionSuggestion option)
    {
        TrackAnalyticsForActionSuggestionButtonClicked(option, stage.LatestTask);

        OnActionSuggestionSelected(option);
    }

    /// <summary>
    /// Carries out a suggestion. It is also reached from Skip and from the automatic Continue,
    /// which bypass analytics. Play and Practice act on the current overview, and Practice needs a
    /// song overview. Continue and Skip fade the controls out and then Feed, and unknown types
    /// throw.
    /// </summary>
    private void OnActionSuggestionSelected(SongActionSuggestion option)
    {
        switch (option.Type)
        {
            case SongActionType.Play:
                taskOverview.OnPlayClicked();
                break;
            case SongActionType.Practice:
                var songOverview = taskOverview as SongOverview;
                if (songOverview != null)
                {
                    songOverview.OnPracticeClicked();
                }
                else
                {
                    Log.Error("Offering 'Practice' for a non-song Task.");
                }
                break;
            case SongActionType.Continue:
                // ReturnToLesson runs first when the stage should move forward, but the controls
                // still fade out and Feed still follows.
                if (suggestionManager.ShouldMoveForward)
                {
                    ReturnToLesson();
                }

                ShowControls(false).OnComplete(Feed);
                break;
            case SongActionType.Skip:
                ShowControls(false).OnComplete(Feed);
                break;
            case SongActionType.Troubleshoot:
                TroubleshootMenu<TroubleshootInputMenu>.Show();
                break;
            default:
                throw new ArgumentException("Unsupported action suggestion.");
        }
    }

    private void ShowContent(bool show, Action onComplete = null)
    {
        // Unity's overloaded equality makes a destroyed page compare equal to null, so a deferred
        // callback arriving after destruction does nothing.
        if (this == null)
        {
            return;
        }

        // While a fade is running, the request is attached to that sequence's completion, so show
        // and hide never animate at the same time.
        if (contentTweenSequence != null && contentTweenSequence.IsPlaying())
        {
            var tempSequence = contentTweenSequence;

            tempSequence.OnComplete(() => ShowContent(show, onComplete));
        }
        else
        {
            contentWrapperCanvasGroup.interactable = contentWrapperCanvasGroup.blocksRaycasts = show;

            // Already at the target alpha: no tween is made and onComplete runs at once, so
            // callers such as Feed still go on.
            if ((show && contentWrapperCanvasGroup.alpha >= 1f) ||
                (!show && contentWrapperCanvasGroup.alpha <= 0f))
            {
                if (onComplete != null)
                {
                    onComplete();
                }

                return;
            }

            var duration = show ? .4f : .2f;

            contentTweenSequence = DOTween.Sequence();
            contentTweenSequence.Append(contentWrapperCanvasGroup.DOFade(show ? 1f : 0f, duration));

            if (show)
            {
                // Showing starts 30 units below the resting position and eases up into it while
                // fading in over 0.4 s; hiding only fades, over 0.2 s.
                contentWrapper.SetAnchoredPositionY(targetContentWrapperAnchoredPos.y - 30f);
                contentTweenSequence.Join(contentWrapper.DOAnchorPos(targetContentWrapperAnchoredPos, duration)).SetEase(Ease.OutCubic);
            }

            contentTweenSequence.OnComplete(() =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            });
        }
    }

    private void ShowErrorNotification(bool show, Action onComplete = null)
    {
        // Killing the old tween first lets a fast show/hide reversal start from the current alpha
        // without the old completion running.
        KillTween(ref errorNotificationTween);

        errorNotification.interactable = errorNotification.blocksRaycasts = show;

        if (show)
        {
            errorNotification.alpha = 0f;
            errorNotification.gameObject.SetActive(true);
        }

        errorNotificationTween = errorNotification.DOFade(show ? 1f : 0f, .2f);
        errorNotificationTween.OnComplete(() =>
        {
            // The object is only deactivated after a hide finishes, so the fade-out stays visible.
            if (!show)
            {
                errorNotification.gameObject.SetActive(false);
            }

            if (onComplete != null)
            {
                onComplete();
            }
        });
    }

    /// <summary>
    /// Returns the tween so callers can chain work on it, such as Feed after the controls fade out.
    /// Showing resets alpha to 1 at once, and hiding fades to 0 over 0.2 s.
    /// </summary>
    private Tween ShowControls(bool show)
    {
        KillTween(ref controlsTween);

        bottomButtonsCanvasGroup.blocksRaycasts = bottomButtonsCanvasGroup.interactable = show;

        if (show)
        {
            bottomButtonRoot.SetAnchoredPositionY(0f);
            bottomButtonsCanvasGroup.alpha = 1f;

            controlsTween = bottomButtonRoot.DOAnchorPosY(bottomButtonRoot.anchoredPosition.y, 0.4f).SetDelay(0.4f).SetEase(Ease.OutQuart);
        }
        else
        {
            controlsTween = bottomButtonsCanvasGroup.DOFade(0f, 0.2f);
        }

        return controlsTween;
    }

    /// <summary>
    /// Shows the indicator at 0.6 alpha, not fully opaque. It is activated at once on show and
    /// deactivated only after the hide fade completes.
    /// </summary>
    private Tween ShowLoadingIndicator(bool show)
    {
        KillTween(ref loadingIndicatorTween);

        loadingIndicatorTween = loadingIndicator.DOFade(show ? 0.6f : 0f, .1f);

        if (show)
        {
            loadingIndicator.gameObject.SetActive(true);
        }
        else
        {
            loadingIndicatorTween.OnComplete(() => loadingIndicator.gameObject.SetActive(false));
        }

        return loadingIndicatorTween;
    }

    private void TrackAnalyticsForActionSuggestionButtonClicked(SongActionSuggestion option, Task task)
    {
        // The context records which buttons were visible: every suggestion except None type, as
        // labels joined by commas. For example, two visible buttons give their two labels with one
        // comma between them.
        var visibleButtonLabels = SongActionSuggester.ToEnumerable(suggestionManager.GetCallToAction()).Where(o => o.Type != SongActionType.None).Select(o => o.Label).ToArray();
        var buttonContext = string.Join(",", visibleButtonLabels);

        var analyticsParameters = new Dictionary<string, object>
        {
            { "Task Id", task.Id },
            { "Mission Id", task.ParentMission != null ? task.ParentMission.Id : (string)null },
            { "Source", AnalyticsSource },
            { "Context", buttonContext },
        };

        if (task is SongTask)
        {
            analyticsParameters["Song Id"] = ((SongTask)task).SongData.SongId;
        }

        // The event name is the clicked suggestion's label, so each button type is logged as its
        // own event.
        AnalyticsLogger.LogCustomEvent(option.Label, analyticsParameters);
    }
}
