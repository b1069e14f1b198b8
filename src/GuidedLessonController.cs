/*
 * Runs a daily guided lesson, either by restoring its status from profile load data or by starting
 * a new one for a chosen extent. It then loads tasks through a task repository, builds one stage
 * per playable stage blueprint and walks the stages in order, copying each stage's state into its
 * own state property. Subscriptions live in three groups with different lifetimes:
 * controller-wide, per lesson and per current stage. When the status becomes Completed, a timer
 * counts down to the next lesson and then re-initializes to Available. Progress is posted to
 * server endpoints and to analytics through two nested trackers. LessonExtent and NamedValue pair
 * a value with a name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using Privaren.Models;
using Zenject;

public class GuidedLessonController : IGuidedLessonController, IDailyLessonStatus, IDisposable {
  /// <summary>
  /// Holds only the current stage's event subscriptions; it is cleared on every stage change and by
  /// Clear.
  /// </summary>
  private readonly UniRx.CompositeDisposable stageSubscriptions = new UniRx.CompositeDisposable();
  /// <summary>
  /// Holds per-lesson subscriptions (task loading, waiting for the menu); Clear drops them so a
  /// reset lesson gets no late callbacks.
  /// </summary>
  private readonly UniRx.CompositeDisposable lessonSubscriptions = new UniRx.CompositeDisposable();
  /// <summary>
  /// Holds subscriptions that last as long as the controller; only Dispose releases them, never
  /// Clear.
  /// </summary>
  private readonly UniRx.CompositeDisposable controllerSubscriptions = new UniRx.CompositeDisposable();
  /// <summary>
  /// Shared with the MetricsTracker built in the constructor, and also used directly for reminder
  /// scheduling.
  /// </summary>
  private readonly GuidedLessonController.AnalyticsTracker analyticsTracker = new GuidedLessonController.AnalyticsTracker();
  private readonly UniRx.ReactiveProperty<GuidedLessonState> state = new UniRx.ReactiveProperty<GuidedLessonState>(GuidedLessonState.Idle);
  private readonly UniRx.ReactiveProperty<GuidedLessonStatusCode> statusCode = new UniRx.ReactiveProperty<GuidedLessonStatusCode>(GuidedLessonStatusCode.Available);

  [Inject]
  public GuidedLessonController(ProfileManager profileManager, FeedbackSettings feedbackSettings) {
    this.profileManager = profileManager;
    this.feedbackSettings = feedbackSettings;
    this.metricsTracker = new GuidedLessonController.MetricsTracker(this.analyticsTracker);
    // Restores the lesson from the status sent with the first profile load.
    this.controllerSubscriptions.Add(this.profileManager.FirstTimeLoading.Subscribe(new Action<ProfileLoadData>(this.OnFirstTimeLoading)));

    // CombineLatest emits only after each of the three visibility streams has emitted once; the
    // result is true while any stage menu page is visible.
    var stageMenuVisible = Observable.CombineLatest(MenuPage<DailyLessonStageCarouselMenuPage>.Visible, MenuPage<DailyLessonStagePlaylistMenuPage>.Visible, MenuPage<GuidedLessonStageMenuPage>.Visible, AnyTrue);
    this.controllerSubscriptions.Add(stageMenuVisible.Subscribe(new Action<bool>(this.OnStageMenuVisibilityChanged)));

    // Start and End states trigger the lesson start and end tracking in OnStateChanged.
    this.controllerSubscriptions.Add(this.state.DistinctUntilChanged().Subscribe(new Action<GuidedLessonState>(this.OnStateChanged)));

    // DistinctUntilChanged then Buffer(2, 1) yields overlapping pairs [previous, current]; for
    // example true then false gives [true, false], meaning the menu was just hidden.
    var dailyLessonMenuVisibility = MenuPage<DailyLessonMenuPage>.Visible.DistinctUntilChanged().Buffer(2, 1);
    // On hide, the current lesson state decides whether the lesson is cleared.
    this.controllerSubscriptions.Add(dailyLessonMenuVisibility.Where(WasHidden).Select(new Func<IList<bool>, GuidedLessonState>(this.GetCurrentState)).Subscribe(new Action<GuidedLessonState>(this.OnDailyLessonMenuHidden)));

    // Every switch to Completed sets the next-lesson time and starts its timer.
    this.controllerSubscriptions.Add(this.statusCode.Where(IsCompleted).Subscribe(new Action<GuidedLessonStatusCode>(this.OnLessonCompleted)));

    this.controllerSubscriptions.Add(Observable.EveryApplicationPause().Subscribe(new Action<bool>(this.OnApplicationPause)));
  }

  /// <summary>
  /// Static copy of IsStageRunning, written in the same assignment.
  /// </summary>
  public static bool IsStageRunningLegacy { get; private set; }

  public Instrument Instrument { get; private set; }

  public LessonExtent SelectedExtent { get; private set; }

  public SyllabusCategory? SelectedSyllabusCategory { get; private set; }

  public LessonBlueprint Blueprint { get; private set; }

  public LessonMetrics Metrics { get; private set; }

  public LessonTaskRepository TaskRepository { get; private set; }

  public List<LessonStage> Stages { get; private set; }

  public LessonStage CurrentStage { get; private set; }

  public TaskCompletion CurrentTaskCompletion {
    get {
      // Null when no repository or stage exists yet.
      return this.TaskRepository != null && this.CurrentStage != null ? this.TaskRepository.GetCompletion(this.CurrentStage.CurrentTask) : null;
    }
  }

  public DateTime NextLessonUTC { get; private set; }

  /// <summary>
  /// Negative once NextLessonUTC has passed.
  /// </summary>
  public TimeSpan TimeLeftForNextLesson { get { return this.NextLessonUTC - System.DateTime.UtcNow; } }

  public GuidedLessonState CurrentState { get { return this.state.Value; } }

  public GuidedLessonStatusCode CurrentStatusCode { get { return this.statusCode.Value; } }

  public UniRx.IObservable<GuidedLessonState> State { get { return this.state; } }

  public UniRx.IObservable<GuidedLessonStatusCode> StatusCode { get { return this.statusCode; } }

  public bool IsStageRunning { get; private set; }

  public bool IsCurrentStageCompleted {
    get { return this.CurrentStage != null && this.CurrentStage.IsCompleted.Value; }
  }

  public bool IsCurrentStageRunningAndCompleted {
    get { return IsStageRunning && IsCurrentStageCompleted; }
  }

  public bool IsPathSelectionPossible {
    // Needs a non-bass instrument and a master level of at least 1.0.
    get { return this.Instrument != Instrument.BASS && this.profileManager.Current.MasterLevel >= 1.0f; }
  }

  public bool CanUserPlayAnotherLesson {
    get {
      SubscriptionInfo subscription = LegacySingleton<UserManager>.Instance.Current.Subscription;
      // True only for a premium subscription that has not expired.
      return subscription.IsPremium() && !subscription.IsExpired();
    }
  }

  public bool CanLessonBePlayed {
    // The feature flag must be on; a completed lesson can still be replayed by a user who may play
    // another.
    get { return FeatureConfig.Current.DailyLesson && (this.statusCode.Value != GuidedLessonStatusCode.Completed || CanUserPlayAnotherLesson); }
  }

  public bool HasRuntimeInCurrentSession {
    get { return this.metricsTracker.HasRuntimeInCurrentSession; }
  }

  /// <summary>
  /// This and Loaded dereference TaskRepository without a null check, so Clear must have run first
  /// (Initialize calls it).
  /// </summary>
  public IEnumerable<SyllabusCategory> NonPlayableSyllabusCategories {
    get { return this.TaskRepository.GetNonPlayableCategories(); }
  }

  public UniRx.IObservable<bool> Loaded {
    get { return this.TaskRepository.Loaded; }
  }

  public string CurrentContentSourceForAnalytics {
    get { return this.TaskRepository != null ? this.TaskRepository.GetContentSource() : null; }
  }

  /// <summary>
  /// Clear puts the state back to Setup; the status is then set to Available, because Clear does
  /// not touch it.
  /// </summary>
  public void Initialize(Instrument instrument) {
    Clear();
    this.Instrument = instrument;
    this.statusCode.Value = GuidedLessonStatusCode.Available;
  }

  public void InitializeFromStatusResponse(GuidedLessonStatusResponse response, Instrument instrument) {
    Initialize(instrument);

    // A null response leaves a fresh Available lesson.
    if (response == null) {
      return;
    }

    // Setting Completed here already fires the Completed subscription, which schedules a timer for
    // local midnight; the Completed branch below then replaces that time with the server's and
    // reschedules.
    this.statusCode.Value = response.StatusCode;

    // Server metrics are only kept for an ongoing lesson; otherwise the empty metrics from Clear
    // remain.
    if (response.StatusCode == GuidedLessonStatusCode.Ongoing && response.Metrics != null) {
      this.Metrics = response.Metrics;
    }

    switch (this.statusCode.Value) {
      case GuidedLessonStatusCode.Ongoing:
        // Total length is the sum of the stage lengths; for example, stages of 10 and 5 minutes
        // give a 15-minute blueprint.
        TimeSpan length = TimeSpan.FromMinutes(response.StageStatuses.Sum(entry => entry.Value.Length.TotalMinutes));
        this.Blueprint = new LessonBlueprint(length);

        foreach (StageBlueprint stageBlueprint in this.Blueprint.StageMap) {
          StageStatus stageStatus;
          response.StageStatuses.TryGetValue(stageBlueprint.Key, out stageStatus);

          if (stageStatus != null) {
            stageBlueprint.Length = stageStatus.Length;
            stageBlueprint.StartPath = stageStatus.Path;
            stageBlueprint.StartRuntime = stageStatus.Runtime;
            // A stage is playable only while runtime is below length; 5 of 5 minutes is not
            // playable.
            stageBlueprint.IsPlayable = stageStatus.Runtime < stageStatus.Length;
          } else {
            // Stages the server did not report are never playable.
            stageBlueprint.IsPlayable = false;
          }
        }

        // Tasks are not loaded yet; loading waits for the daily lesson menu.
        this.state.Value = GuidedLessonState.Idle;

        // Take(1) loads tasks on the first showing only; the subscription sits in the lesson group
        // so Clear cancels it if the menu never appears.
        this.lessonSubscriptions.Add(MenuPage<DailyLessonMenuPage>.Visible.WhereTrue().Take(1).Subscribe(OnDailyLessonMenuShown));

        break;
      case GuidedLessonStatusCode.Completed:
        this.NextLessonUTC = response.NextLessonUTC;
        this.ScheduleNextLessonTimer();
        break;
    }
  }

  /// <summary>
  /// An ongoing lesson cannot be replaced; a completed one is restarted only if
  /// CanUserPlayAnotherLesson, and Initialize resets the status to Available so BuildStages treats
  /// it as new.
  /// </summary>
  public void StartNewLesson(LessonExtent extent, Instrument instrument) {
    switch (this.statusCode.Value) {
      case GuidedLessonStatusCode.Ongoing:
        Log.Warning("Another lesson is ongoing.");
        break;
      case GuidedLessonStatusCode.Completed:
        if (CanUserPlayAnotherLesson == false) {
          Log.Warning("User can't start another lesson right now [CanUserPlayAnotherLesson={0}]", CanUserPlayAnotherLesson);
          break;
        }
        Initialize(instrument);
        SelectedExtent = extent;
        Blueprint = new LessonBlueprint(extent);
        LoadTasks();
        break;
      case GuidedLessonStatusCode.Available:
        Initialize(instrument);
        this.SelectedExtent = extent;
        this.Blueprint = new LessonBlueprint(extent);
        LoadTasks();
        break;
    }
  }

  /// <summary>
  /// Only acts while a stage menu is visible, so CurrentStage is assumed non-null then.
  /// </summary>
  public void Pause() {
    if (IsStageRunning) {
      CurrentStage.Pause();
    }
  }

  public void Resume() {
    if (IsStageRunning) {
      CurrentStage.Resume();
    }
  }

  /// <summary>
  /// Steps through the post-lesson screens: Summary, Rating, then ReminderScheduling on mobile or
  /// FeedbackDone elsewhere, then Done. Any other state is left unchanged.
  /// </summary>
  public void Skip() {
    switch (this.state.Value) {
      case GuidedLessonState.Summary: this.state.Value = GuidedLessonState.Rating; break;
      case GuidedLessonState.Rating: this.state.Value = PlatformDefines.Mobile ? GuidedLessonState.ReminderScheduling : GuidedLessonState.FeedbackDone; break;
      case GuidedLessonState.ReminderScheduling: this.state.Value = GuidedLessonState.Done; break;
    }
  }

  public void OnLessonIntroduced() {
    LocalSettings.IsDailyLessonIntroduced = true;
    // Shows the loading state only if tasks are still loading; TaskRepository must exist.
    if (!this.TaskRepository.IsLoaded) {
      this.state.Value = GuidedLessonState.Loading;
    }
  }

  /// <summary>
  /// A path can be chosen once per lesson; later calls are logged and ignored. CurrentStage must be
  /// set.
  /// </summary>
  public void OnSyllabusPathSelected(SyllabusCategory category) {
    if (this.TaskRepository.SelectedSyllabusPath.HasValue) {
      Log.Warning("A path has already been selected for the ongoing lesson [TaskRepository.SelectedSyllabusPath={0}].", this.TaskRepository.SelectedSyllabusPath.Value);
      return;
    }

    this.TaskRepository.SelectedSyllabusPath = category;
    this.CurrentStage.SelectPath(category);
  }

  public void OnStageIntroduced() {
    this.CurrentStage.IsIntroduced.Value = true;
  }

  public void OnStageConcluded() {
    this.CurrentStage.IsConcluded.Value = true;
  }

  /// <summary>
  /// Summary also makes a later hide of the daily lesson menu clear the lesson.
  /// </summary>
  public void OnLessonConcluded() {
    this.state.Value = GuidedLessonState.Summary;
  }

  public void OnReminderScheduled(TimeSpan reminderDelay, DateTime nextPlayUtc) {
    this.analyticsTracker.LessonScheduled(reminderDelay, nextPlayUtc, this.Instrument);
  }

  /// <summary>
  /// Resets the lesson but keeps controller subscriptions and the status code; callers set the
  /// status themselves.
  /// </summary>
  public void Clear() {
    this.stageSubscriptions.Clear();
    this.lessonSubscriptions.Clear();

    Disposable.SafeDispose(ref this.nextLessonTimer);
    this.Blueprint = null;
    this.Stages = new List<LessonStage>();
    this.Metrics = new LessonMetrics();
    // The old repository is disposed before it is replaced, so its pending work stops.
    this.TaskRepository?.Dispose();
    this.TaskRepository = new LessonTaskRepository(this);
    this.metricsTracker.Reset();
    this.state.Value = GuidedLessonState.Setup;
  }

  public void Dispose() {
    this.stageSubscriptions.Dispose();
    this.lessonSubscriptions.Dispose();
    this.controllerSubscriptions.Dispose();
    this.TaskRepository?.Dispose();
    Disposable.SafeDispose(ref this.nextLessonTimer);
  }

  /// <summary>
  /// Both overloads return null when no repository exists.
  /// </summary>
  public TaskCompletion GetInLessonCompletionForTask(string taskId) {
    return this.TaskRepository?.GetCompletionById(taskId);
  }

  public TaskCompletion GetInLessonCompletionForTask(LessonTask task) {
    return this.TaskRepository?.GetCompletion(task);
  }

  /// <summary>
  /// The load subscription is in the lesson group, so Clear abandons a load in progress and
  /// BuildStages never runs for a discarded lesson.
  /// </summary>
  private void LoadTasks() {
    this.state.Value = GuidedLessonState.Loading;
    this.lessonSubscriptions.Add(this.TaskRepository.Load().Subscribe(new Action<Unit>(this.OnTasksLoaded)));
  }

  private void BuildStages() {
    // The second argument is true unless an ongoing lesson is being resumed.
    this.Blueprint.UpdatePlayability(this.TaskRepository.HasTasksFor, this.statusCode.Value != GuidedLessonStatusCode.Ongoing);

    // Only a fresh lesson prepares its blueprint and enters Start, which posts the lesson start; a
    // resumed lesson skips this. Start is set before Ongoing.
    if (this.statusCode.Value == GuidedLessonStatusCode.Available) {
      this.Blueprint.Prepare();
      this.state.Value = GuidedLessonState.Start;
      this.statusCode.Value = GuidedLessonStatusCode.Ongoing;
    }

    // One stage per playable stage blueprint, in blueprint order.
    foreach (StageBlueprint stageBlueprint in this.Blueprint.PlayableStageMap) {
      this.Stages.Add(new LessonStage(stageBlueprint, this.TaskRepository, this, this.feedbackSettings));
    }

    AdvanceToNextStage();
  }

  private void AdvanceToNextStage() {
    // Old stage subscriptions are dropped first so a finished stage's events no longer reach the
    // handlers below.
    this.stageSubscriptions.Clear();
    this.CurrentStage = this.Stages.FirstOrDefault(IsNotConcluded);
    if (this.CurrentStage == null || this.feedbackSettings.ShowFeedbackToUser.Value == false) {
      // It means the lesson is just completed
      this.state.Value = GuidedLessonState.End;
      // Completed starts the next-lesson timer through the status subscription; End posts the
      // lesson end.
      this.statusCode.Value = GuidedLessonStatusCode.Completed;
    } else {
      this.stageSubscriptions.Add(this.CurrentStage.State.DistinctUntilChanged().Subscribe(new Action<GuidedLessonState>(OnStageStateChanged)));
      this.stageSubscriptions.Add(this.CurrentStage.StartedTasks.ObserveAdd().Subscribe(new Action<CollectionAddEvent<LessonTask>>(OnTaskStarted)));
      this.stageSubscriptions.Add(this.CurrentStage.SkippedTasks.ObserveAdd().Subscribe(new Action<CollectionAddEvent<LessonTask>>(OnTaskSkipped)));
      this.stageSubscriptions.Add(this.CurrentStage.SkippedTasks.ObserveRemove().Subscribe(new Action<CollectionRemoveEvent<LessonTask>>(OnTaskUnskipped)));
      this.stageSubscriptions.Add(this.CurrentStage.CompletedTasks.ObserveAdd().Subscribe(new Action<CollectionAddEvent<LessonTask>>(OnTaskCompleted)));
      // Skip(1) ignores the first emitted value so only later progress changes are tracked.
      this.stageSubscriptions.Add(this.CurrentStage.Progress.Completion.Skip(1).Subscribe(new Action<float>(OnStageCompletionChanged)));
    }
  }

  /// <summary>
  /// Disposing the previous timer keeps a single pending timer; the new one fires once after the
  /// remaining time.
  /// </summary>
  private void ScheduleNextLessonTimer() {
    Disposable.SafeDispose(ref this.nextLessonTimer);
    this.nextLessonTimer = Observable.Timer(this.TimeLeftForNextLesson).Subscribe(new Action<long>(OnNextLessonAvailable));
  }

  private static readonly YLog Log = new YLog("GuidedLessonController", YLog.Level.Info);
  private readonly ProfileManager profileManager;
  private readonly FeedbackSettings feedbackSettings;
  private readonly GuidedLessonController.MetricsTracker metricsTracker;
  private IDisposable nextLessonTimer;

  private void OnFirstTimeLoading(ProfileLoadData loadData) {
    this.InitializeFromStatusResponse(loadData.GuidedLessonStatus, loadData.LastUsedInstrument);
  }

  private static bool AnyTrue(bool first, bool second, bool third) {
    return first || second || third;
  }

  private void OnStageMenuVisibilityChanged(bool visible) {
    this.IsStageRunning = IsStageRunningLegacy = visible;
  }

  private void OnStateChanged(GuidedLessonState newState) {
    switch (newState) {
      case GuidedLessonState.Start:
        // Start and End read Blueprint, so it must be set before these states are entered.
        metricsTracker.TrackLessonStart(Blueprint.GetStageDescriptions(), Blueprint.ExpectedLength.Value);
        break;
      case GuidedLessonState.End:
        metricsTracker.TrackLessonEnd(Blueprint.ExpectedLength.Value);
        break;
    }
  }

  private static bool WasHidden(IList<bool> visibility) {
    return visibility[0] && !visibility[1];
  }
  /// <summary>
  /// The visibility pair is ignored; only the lesson state at hide time matters.
  /// </summary>
  private GuidedLessonState GetCurrentState(IList<bool> visibility) {
    return this.state.Value;
  }

  private void OnDailyLessonMenuHidden(GuidedLessonState currentState) {
    // Depends on enum declaration order: Summary and every state declared after it count as a
    // finished lesson.
    if (currentState >= GuidedLessonState.Summary) {
      this.Clear();
    }
  }

  private static bool IsCompleted(GuidedLessonStatusCode status) {
    return status == GuidedLessonStatusCode.Completed;
  }

  private void OnLessonCompleted(GuidedLessonStatusCode status) {
    // The next lesson opens at the next local midnight, expressed in UTC; finishing at 15:00 local
    // gives 00:00 local the following day, converted.
    this.NextLessonUTC = System.DateTime.Now.AddDays(1).Date.ToUniversalTime();
    this.ScheduleNextLessonTimer();
  }

  private void OnApplicationPause(bool paused) {
    // On resume, and only while a timer exists, the timer is rebuilt from NextLessonUTC so the
    // remaining time is recalculated.
    if (!paused && this.nextLessonTimer != null) {
      this.ScheduleNextLessonTimer();
    }
  }

  /// <summary>
  /// Called only with true, since the stream is filtered by WhereTrue.
  /// </summary>
  private void OnDailyLessonMenuShown(bool visible) {
    this.LoadTasks();
  }

  private void OnTasksLoaded(UniRx.Unit unit) {
    this.BuildStages();
  }

  private static bool IsNotConcluded(LessonStage stage) {
    return !stage.IsConcluded.Value;
  }

  private void OnStageStateChanged(GuidedLessonState stageState) {
    // StageEnd moves to the next stage; any other stage state is copied into the lesson state.
    if (stageState == GuidedLessonState.StageEnd) {
      AdvanceToNextStage();
    } else {
      // Tasks are filled lazily when play begins, unless the stage already has tasks or still
      // waits for a path choice.
      if (stageState == GuidedLessonState.StagePlay && this.CurrentStage.Tasks.Count == 0 && this.CurrentStage.RequiresPathSelection.Value == false) {
        this.CurrentStage.PopulateTasks();
      }

      this.state.Value = stageState;
    }
  }

  private void OnTaskStarted(CollectionAddEvent<LessonTask> addEvent) {
    this.Metrics.PlayedTaskCount++;
  }

  private void OnTaskSkipped(CollectionAddEvent<LessonTask> addEvent) {
    this.Metrics.SkippedTaskCount++;
  }

  /// <summary>
  /// Un-skipping reverses the skip count, so it reflects the tasks skipped at present.
  /// </summary>
  private void OnTaskUnskipped(CollectionRemoveEvent<LessonTask> removeEvent) {
    this.Metrics.SkippedTaskCount--;
  }

  private void OnTaskCompleted(CollectionAddEvent<LessonTask> addEvent) {
    this.Metrics.CompletedTaskCount++;
  }

  private void OnStageCompletionChanged(float completion) {
    this.metricsTracker.TrackStageProgress(this.CurrentStage, this.Metrics);
  }

  private void OnNextLessonAvailable(long tick) {
    // Reopens the lesson as Available for the same instrument.
    this.Initialize(this.Instrument);
  }

  /// <summary>
  /// Posts lesson start, end and stage progress to the server and forwards matching analytics
  /// events. It also adds up the play time tracked since the last Reset, which Clear calls.
  /// </summary>
  private class MetricsTracker {
    private readonly GuidedLessonController.AnalyticsTracker analyticsTracker;

    public MetricsTracker(GuidedLessonController.AnalyticsTracker analyticsTracker) {
      this.analyticsTracker = analyticsTracker;
    }

    public TimeSpan TrackedRuntime { get; private set; }

    public bool HasRuntimeInCurrentSession {
      get { return TrackedRuntime > TimeSpan.Zero; }
    }

    public void Reset() {
      this.TrackedRuntime = TimeSpan.Zero;
    }

    public void TrackLessonStart(List<Dictionary<string, object>> stages, TimeSpan expectedLength) {
      ApiRequest request = CreateRequest("/profile/daily_lesson/start");
      request.AddField("stages", stages);
      request.Execute();
      this.analyticsTracker.LessonStarted(expectedLength);
    }

    public void TrackLessonEnd(TimeSpan expectedLength) {
      ApiRequest request = CreateRequest("/profile/daily_lesson/end");
      request.Execute();
      this.analyticsTracker.LessonFinished(expectedLength);
    }

    public void TrackStageProgress(LessonStage stage, LessonMetrics metrics) {
      ApiRequest request = CreateRequest("/profile/daily_lesson/track");
      request.AddField("stage_key", stage.Key.ToString());
      // Only the newest play interval is sent, not the stage's total runtime.
      request.AddField("time_delta", stage.Progress.LastPlayTimeDelta.TotalSeconds);
      request.AddField("metrics", metrics);
      if (stage.Path.HasValue) {
        request.AddField("stage_path", (int)stage.Path.Value);
      }
      request.Execute();

      // Runtime minus the newest interval is zero only on the stage's first interval; for example,
      // runtime 30 s with a 30 s delta gives zero, which reports the part as started.
      if (stage.Progress.Runtime.Value - stage.Progress.LastPlayTimeDelta == TimeSpan.Zero) {
        this.analyticsTracker.StagePartStarted(stage.Key);
      }
      if (stage.IsCompleted.Value) {
        this.analyticsTracker.StagePartFinished(stage.Key);
      }

      // Any tracked time makes HasRuntimeInCurrentSession true.
      TrackedRuntime += stage.Progress.LastPlayTimeDelta;
    }

    private static ApiRequest CreateRequest(string path) {
      // All tracking requests use POST.
      return new ApiRequest(path, BestHTTP.HTTPMethods.Post, null, false);
    }
  }

  /// <summary>
  /// Sends named analytics events with small property dictionaries.
  /// </summary>
  private class AnalyticsTracker {
    public AnalyticsTracker() {
    }

    public void LessonStarted(TimeSpan duration) {
      // Duration is cut to whole minutes; 14.9 minutes is sent as 14.
      AnalyticsService.TrackEvent("Daily Lesson Started", new Dictionary<string, object> { { "Duration", (int)duration.TotalMinutes } }, true, true);
    }

    public void LessonFinished(TimeSpan duration) {
      AnalyticsService.TrackEvent("Daily Lesson Finished", new Dictionary<string, object> { { "Duration", (int)duration.TotalMinutes } }, true, true);
    }

    public void StagePartStarted(StageKey stageKey) {
      AnalyticsService.TrackEvent("Daily Lesson Part Started", new Dictionary<string, object> { { "Daily Lesson Part Name", stageKey } }, true, true);
    }

    public void StagePartFinished(StageKey stageKey) {
      AnalyticsService.TrackEvent("Daily Lesson Part Finished", new Dictionary<string, object> { { "Daily Lesson Part Name", stageKey } }, true, true);
    }

    /// <summary>
    /// The delay is cut to whole hours, and the reminder time is the next play time plus the delay;
    /// 10:00 plus 2.5 hours is reported as 2 hours and 12:30.
    /// </summary>
    public void LessonScheduled(TimeSpan reminderDelay, DateTime nextPlayUtc, Instrument instrument) {
      AnalyticsService.TrackEvent(
        "Daily Lesson Scheduled",
        new Dictionary<string, object> {{"Daily Lesson Scheduled In Hours", (int) reminderDelay.TotalHours},
          {
            "Next Play UTC",
            nextPlayUtc.ToString("yyyy-MM-ddTHH:mm:ssZ")
          },
          {
            "Next Reminder UTC",
            nextPlayUtc.Add(reminderDelay).ToString("yyyy-MM-ddTHH:mm:ssZ")
          },
          {
            "Instrument",
            instrument
          }
        }, true, true);
    }
  }
}

/// <summary>
/// A named lesson size that also carries a premium flag.
/// </summary>
public class LessonExtent : NamedValue {
  public LessonExtent(int value, string name, bool premium) : base(value, name) {
    this.Premium = premium;
  }

  public bool Premium { get; private set; }
}

/// <summary>
/// Pairs an untyped value with a display name; both are set only in the constructor.
/// </summary>
public class NamedValue {
  public NamedValue(object value, string name) {
    this.Value = value;
    this.Name = name;
  }

  public object Value { get; private set; }

  public string Name { get; private set; }
}
