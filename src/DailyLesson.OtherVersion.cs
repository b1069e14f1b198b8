/*
 * Runs the whole Daily Lesson flow as static, shared state: restoring a saved status, loading
 * tasks, building stages, stepping through them, and scheduling the next lesson. Reload resets
 * everything and restores saved progress. StartLesson or the menu opening then begins loading, and
 * once the task repository is ready and the intro is passed, BuildStages creates stage objects and
 * StartNextStage subscribes to the current stage's events. State and StatusCode are observed by
 * menus. When StatusCode becomes Completed, a timer is armed that calls Reload when the next
 * lesson is due.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using UniRx;
using UnityEngine.Assertions;

/// <summary>
/// High-level logic that drives the flow of a Daily Lesson (e.g. its various stage transitions).
/// </summary>
public static class DailyLesson
{
    public static DailyLessonBlueprint Blueprint { get; private set; }

    public static DailyLessonTaskRepository TaskRepository { get; private set; }

    /// <summary>
    /// List that keeps track of the completion states of each one of the stages in a user's Daily Lesson.
    /// </summary>
    public static List<DailyLessonStage> Stages { get; private set; }
    public static DailyLessonStage CurrentStage { get; private set; }
    public static DateTime NextLessonUTC { get; private set; }
    /// <summary>
    /// Negative once NextLessonUTC has passed.
    /// </summary>
    public static TimeSpan TimeLeftForNextLesson { /// <summary>
        /// This property/getter determines how much time is left for a user until they get their next lesson.
        /// </summary>
        get { return NextLessonUTC - DateTime.UtcNow; }
    }
    public static DailyLessonMetrics LessonMetrics { get; set; }

    private static readonly CompositeDisposable resources = new CompositeDisposable(); // So we can dispose of the stage subs at once.
    /// <summary>
    /// Pending timer that reloads the lesson when the next one is due; also read on app resume to
    /// decide whether to restart it.
    /// </summary>
    private static IDisposable reminderTimerSubscription;
    /// <summary>
    /// Feeds BuildStages; replaced on every Reload so only one such subscription exists.
    /// </summary>
    private static IDisposable startOrEndLoadingSubscription;

    public static ReactiveProperty<DailyLessonStatusCode> StatusCode { get; private set; }
    public static ReactiveProperty<DailyLessonState> State { get; private set; }
    public static IObservable<Unit> OnLessonStart { get; private set; }
    public static IObservable<Unit> OnLessonEnd { get; private set; }

    public static bool IsStageRunning { get; private set; }

    /// <summary>
    /// False when no stage has been picked yet, so callers need not null-check CurrentStage.
    /// </summary>
    public static bool IsCurrentStageCompleted { get { return CurrentStage != null && CurrentStage.IsCompleted.Value; } }
    public static bool IsCurrentStageRunningAndCompleted { get { return IsStageRunning && IsCurrentStageCompleted; } }

    /// <summary>
    /// Drums never allow path selection; other instruments need a master level of at least 1.
    /// </summary>
    public static bool IsPathSelectionPossible { get { return ProfileManager.CurrentInstrument != Instrument.Drums && ProfileManager.Instance.Current.MasterLevel >= 1f; } }

    public static readonly ReadOnlyReactiveProperty<bool> IsUserInActiveLesson;

    /// <summary>
    /// Premium access is required, and Pro Duo subscriptions are excluded even though they have
    /// premium access.
    /// </summary>
    public static bool CanUserPlayAnotherLesson { get { return ProfileManager.Instance.Current.Subscription.CanAccessPremium() && !ProfileManager.Instance.Current.Subscription.IsProDuo(); } }
    /// <summary>
    /// The profile flag must be on, and a lesson already completed today can only be replayed by
    /// users allowed another lesson.
    /// </summary>
    public static bool CanLessonBePlayed { get { return (bool)DailyLessonFlowProfileProperties.Instance.DailyLesson && (StatusCode.Value != DailyLessonStatusCode.Completed || CanUserPlayAnotherLesson); } }

    static DailyLesson()
    {
        State = new ReactiveProperty<DailyLessonState>(DailyLessonState.Idle);
        StatusCode = new ReactiveProperty<DailyLessonStatusCode>(DailyLessonStatusCode.Available);
        OnLessonStart = State.Where(state => state == DailyLessonState.Start).AsUnitObservable();
        OnLessonEnd = State.Where(state => state == DailyLessonState.End).AsUnitObservable();
        // Any change of status to Completed sets tomorrow's lesson time and arms the reminder
        // timer.
        StatusCode.Where(statusCode => statusCode == DailyLessonStatusCode.Completed).Subscribe(statusCode => ScheduleNextLesson());

        // True only while the carousel or playlist stage page is visible and the lesson is
        // Ongoing; the Do step also keeps IsStageRunning in sync with page visibility.
        IsUserInActiveLesson = MenuPage<DailyLessonStageCarouselMenuPage>.Visible
            .CombineLatest(MenuPage<DailyLessonStagePlaylistMenuPage>.Visible, (isCarouselVisible, isPlaylistVisible) => isCarouselVisible || isPlaylistVisible)
            .Do(isVisible => IsStageRunning = isVisible)
            .CombineLatest(StatusCode, (isVisible, statusCode) => isVisible && statusCode == DailyLessonStatusCode.Ongoing)
            .ToReadOnlyReactiveProperty();

        // On resume, the timer is rebuilt so its delay is recomputed from the current clock, but
        // only if a reminder timer was started before.
        Observable.EveryApplicationPause().Subscribe(isPaused => { if (isPaused == false && reminderTimerSubscription != null) StartReminderTimer(); });
    }

    // Resets the local state and loads the user's saved state.

    public static void Reload(object savedStatus = null)
    {
        // Drops the previous stage subscriptions and reminder timer before new collections replace
        // the old ones.
        DisposeResources();
        DailyLessonMetricsController.Reset();

        DailyLessonStatus lessonStatus = null;
        Stages = new List<DailyLessonStage>();
        TaskRepository = new DailyLessonTaskRepository();
        LessonMetrics = new DailyLessonMetrics();

        Disposable.SafeDispose(ref startOrEndLoadingSubscription);
        // CombineLatest waits for both sources, and Distinct lets each value through only once per
        // subscription, so BuildStages runs at most once per Reload: the first time the repository
        // is ready and the state is not Intro.
        startOrEndLoadingSubscription = TaskRepository.IsReady
            .CombineLatest(State, (isReady, state) => isReady && state != DailyLessonState.Intro)
            .Distinct()
            .Subscribe(canBuildStages => { if (canBuildStages) BuildStages(); });


        // Init state ourselves so subscribers have proper state.
        State.Value = DailyLessonState.Idle;

        try
        {
            // Round-tripping through JSON turns an arbitrary saved object into a
            // DailyLessonStatus; a null savedStatus deserializes to null, the next line throws,
            // and the catch falls back to Available.
            lessonStatus = JsonConvert.DeserializeObject<DailyLessonStatus>(JsonConvert.SerializeObject(savedStatus));
            // For a saved Completed status this triggers ScheduleNextLesson, and the Completed
            // case below then overwrites NextLessonUTC with the saved value.
            StatusCode.Value = lessonStatus.StatusCode;

            // If user is midway thru a lesson, load metrics from it.
            if (lessonStatus.StatusCode == DailyLessonStatusCode.Ongoing && lessonStatus.Metrics != null)
            {
                LessonMetrics = lessonStatus.Metrics;
            }
        }
        catch
        {
            StatusCode.Value = DailyLessonStatusCode.Available;
        }

        switch (StatusCode.Value)
        {
            case DailyLessonStatusCode.Ongoing:
                // The blueprint length is the sum of the saved stage lengths, e.g. saved stages of
                // 10 and 5 minutes give a 15-minute blueprint.
                Blueprint = new DailyLessonBlueprint(TimeSpan.FromMinutes(lessonStatus.StageStatuses.Sum(entry => entry.Value.Length.TotalMinutes)));
                foreach (DailyLessonStageBlueprint stage in Blueprint.StageMap)
                {
                    lessonStatus.StageStatuses.TryGetValue(stage.Key, out DailyLessonStageStatus stageStatus);
                    if (stageStatus != null)
                    {
                        stage.Length = stageStatus.Length;
                        stage.StartPath = stageStatus.Path;
                        stage.StartRuntime = stageStatus.Runtime;
                        // A stage stays playable only if it was left unfinished, e.g. 4 of 5
                        // minutes played is playable while 5 of 5 is not.
                        stage.IsPlayable = stageStatus.Runtime < stageStatus.Length;
                    }
                    else
                    {
                        // Stages absent from the saved status are not replayed.
                        stage.IsPlayable = false;
                    }
                }

                // Removing first keeps repeated Reloads from attaching the handler twice; loading
                // of the resumed lesson waits until the menu page opens.
                DailyLessonMenuPage.OpenedEvent -= OnMenuOpened;
                DailyLessonMenuPage.OpenedEvent += OnMenuOpened;
                break;

            case DailyLessonStatusCode.Completed:
                NextLessonUTC = lessonStatus.NextLessonUTC;
                StartReminderTimer();
                break;

            case DailyLessonStatusCode.Available:
            default:
                // Setup makes the menu page show extent selection.
                State.Value = DailyLessonState.Setup;
                break;
        }
    }

    public static void StartLesson(DailyLessonExtent extent)
    {
        Blueprint = new DailyLessonBlueprint(extent);
        // Available makes BuildStages commit the blueprint and mark the lesson as started.
        StatusCode.Value = DailyLessonStatusCode.Available;
        BeginLoading();
    }

    public static void SelectPath(DailyLessonOption option)
    {
        DailyLessonPath path = (DailyLessonPath)option.Value;
        TaskRepository.ChosenPath = path;
        CurrentStage.SelectPath(path);
    }

    public static void AdvanceStage()
    {
        if (IsStageRunning)
        {
            CurrentStage.Advance();
        }
    }

    public static void RetreatStage()
    {
        if (IsStageRunning)
        {
            CurrentStage.GoBack();
        }
    }

    public static void Continue()
    {
        switch (State.Value)
        {
            case DailyLessonState.Intro:
                LocalSettings.IsDailyLessonIntroduced = true;
                // Leaving Intro unblocks the stage-building subscription; Idle is used when the
                // tasks are already loaded so no loading menu is shown.
                State.Value = TaskRepository.IsReady.Value ? DailyLessonState.Idle : DailyLessonState.Loading;
                break;

            case DailyLessonState.End:
                // The summary screen is only shown when the profile flag enables it.
                State.Value = DailyLessonFlowProfileProperties.Instance.DLSummaryScreen.Value ? DailyLessonState.Summary : DailyLessonState.Rating;
                break;

            case DailyLessonState.Summary:
                State.Value = DailyLessonState.Rating;
                break;

            case DailyLessonState.Rating:
                // Reminder scheduling is offered only on mobile.
                State.Value = PlatformDefines.Mobile ? DailyLessonState.ReminderScheduling : DailyLessonState.Done;
                break;

            case DailyLessonState.ReminderScheduling:
                State.Value = DailyLessonState.Done;
                break;
        }
    }

    private static void BeginLoading()
    {
        // First-time users see the explainer; stages are not built while State is Intro, even if
        // the tasks finish loading.
        State.Value = LocalSettings.IsDailyLessonIntroduced ? DailyLessonState.Loading : DailyLessonState.Intro;
        TaskRepository.Load();
    }

    private static void OnMenuOpened()
    {
        DailyLessonMenuPage.OpenedEvent -= OnMenuOpened;
        BeginLoading();
    }

    private static void BuildStages()
    {
        // The second argument is false only when resuming an Ongoing lesson, whose stage
        // blueprints were already restored by Reload.
        Blueprint.Populate(TaskRepository, StatusCode.Value != DailyLessonStatusCode.Ongoing);

        // Only a fresh lesson commits its blueprint and announces Start; a resumed one keeps its
        // Ongoing status and emits no OnLessonStart.
        if (StatusCode.Value == DailyLessonStatusCode.Available)
        {
            Blueprint.Commit();
            State.Value = DailyLessonState.Start;
            StatusCode.Value = DailyLessonStatusCode.Ongoing;
        }

        foreach (DailyLessonStageBlueprint stage in Blueprint.PlayableStageMap)
        {
            Stages.Add(new DailyLessonStage(stage));
        }

        StartNextStage();
    }

    private static void StartNextStage()
    {
        // Clear disposes the previous stage's subscriptions but keeps the container usable for the
        // next stage.
        resources.Clear();

        // The first stage that is not yet concluded; resumed lessons skip stages concluded
        // earlier.
        CurrentStage = Stages.FirstOrDefault(stage => !stage.IsConcluded.Value);

        // The lesson ends when every stage is concluded or when the feedback flag is off; setting
        // Completed also schedules the next lesson.
        if (CurrentStage == null || GlobalDefines.Instance.ShowFeedbackToUser.Value == false)
        {
            State.Value = DailyLessonState.End;
            StatusCode.Value = DailyLessonStatusCode.Completed;
            return;
        }

        // DistinctUntilChanged keeps a repeated stage state from re-running OnStageStateChanged.
        resources.Add(CurrentStage.State.DistinctUntilChanged().Subscribe(OnStageStateChanged));
        resources.Add(CurrentStage.StartedTasks.ObserveAdd().Subscribe(OnTaskStarted));
        resources.Add(CurrentStage.SkippedTasks.ObserveAdd().Subscribe(OnTaskSkipped));
        resources.Add(CurrentStage.SkippedTasks.ObserveRemove().Subscribe(OnTaskUnskipped));
        resources.Add(CurrentStage.CompletedTasks.ObserveAdd().Subscribe(OnTaskCompleted));
        // Skip(1) ignores the first emission, so progress is reported only on later changes.
        resources.Add(CurrentStage.Progress.Completion.Skip(1).Subscribe(OnProgressChanged));
    }

    private static void ScheduleNextLesson()
    {
        // Tomorrow's local midnight converted to UTC, e.g. at 15:00 local time the next lesson is
        // due at 00:00 local time the following day.
        NextLessonUTC = DateTime.Now.AddDays(1.0).Date.ToUniversalTime();
        StartReminderTimer();
    }

    private static void StartReminderTimer()
    {
        // Disposing first keeps at most one reminder timer pending.
        Disposable.SafeDispose(ref reminderTimerSubscription);
        reminderTimerSubscription = Observable.Timer(TimeLeftForNextLesson).Subscribe(OnReminderTimerElapsed);
    }

    private static void DisposeResources()
    {
        resources.Clear(); // This will dispose all of the Stage resources on exit.
        Disposable.SafeDispose(ref reminderTimerSubscription);
    }

    /// <summary>
    /// Stage states are mirrored into the lesson State, except StageEnd, which moves on to the next
    /// stage instead.
    /// </summary>
    private static void OnStageStateChanged(DailyLessonState state)
    {
        if (state == DailyLessonState.StageEnd)
        {
            StartNextStage();
        }
        else
        {
            // A stage with no tasks and no path choice is concluded as soon as it enters play,
            // since there is nothing to play.
            if (state == DailyLessonState.StagePlay && CurrentStage.Tasks.Count == 0 && !CurrentStage.RequiresPathSelection.Value)
            {
                CurrentStage.Conclude();
            }

            State.Value = state;
        }
    }

    private static void OnTaskStarted(CollectionAddEvent<DailyLessonTask> addEvent)
    {
        LessonMetrics.PlayedTaskCount++;
    }

    private static void OnTaskSkipped(CollectionAddEvent<DailyLessonTask> addEvent)
    {
        LessonMetrics.SkippedTaskCount++;
    }

    private static void OnTaskUnskipped(CollectionRemoveEvent<DailyLessonTask> removeEvent)
    {
        // Undoing a skip decrements the count, so SkippedTaskCount reflects the stage's current
        // skip list.
        LessonMetrics.SkippedTaskCount--;
    }

    private static void OnTaskCompleted(CollectionAddEvent<DailyLessonTask> addEvent)
    {
        LessonMetrics.CompletedTaskCount++;
    }

    private static void OnProgressChanged(float completion)
    {
        DailyLessonMetricsController.ReportProgress(CurrentStage, LessonMetrics);
    }

    private static void OnReminderTimerElapsed(long tick)
    {
        // Reload without saved status falls back to Available and Setup, making a new lesson
        // selectable.
        Reload();
    }
}
