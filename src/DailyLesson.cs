/*
 * Holds the single static daily-lesson session and drives it as reactive state. SetState rebuilds
 * the session from backend data, and SetBlueprint starts one locally; both lead to task loading,
 * and the repository's ReadyEvent then runs OnReady to build the stages. AssignCurrentStage walks
 * the stages in order and mirrors each stage's state into State. When no stage is left, it sets
 * End and Completed. The static constructor ties Completed to a timer that calls SetState again at
 * the next local midnight. UI pages read State and StatusCode, and they call HandleState, the song
 * hooks and UpdateMetrics while a stage runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UniRx;

public static class DailyLesson {

    /// <summary>
    /// Holds the current stage's subscriptions. It is cleared when a stage ends and by Reset, so an
    /// earlier stage cannot keep feeding State.
    /// </summary>
    private static CompositeDisposable disposables = new CompositeDisposable();
    /// <summary>
    /// Pending call to SetState at the next lesson time; Reset disposes it.
    /// </summary>
    private static IDisposable timerSubscription;

    static DailyLesson() {
        // ReadyEvent is reached through the type, so this one subscription serves every
        // TaskRepository that SetState creates.
        DailyLessonTaskRepository.ReadyEvent += OnReady;
        State = new ReactiveProperty<DailyLessonState>(DailyLessonState.Setup);
        StatusCode = new ReactiveProperty<DailyLessonStatusCode>(DailyLessonStatusCode.Available);

        LessonStart = State.Where(x => x == DailyLessonState.Start).AsUnitObservable();
        LessonEnd = State.Where(x => x == DailyLessonState.End).AsUnitObservable();

        // Any Completed notification starts the countdown to the next lesson, including a forced
        // repeat from SetState.
        StatusCode.Where(x => x == DailyLessonStatusCode.Completed).Subscribe(x => StartTimerForNextLesson());
    }

    // Properties

    public static DailyLessonBlueprint Blueprint { get; private set; }

    public static DailyLessonTaskRepository TaskRepository { get; private set; }

    public static List<DailyLessonStage> Stages { get; private set; }

    public static DailyLessonStage CurrentStage { get; private set; }

    /// <summary>
    /// False whenever the stage page is not open, even if the stage itself has finished.
    /// </summary>
    public static bool CurrentStageCompleted => IsStageRunning && CurrentStage != null && CurrentStage.IsCompleted.Value;

    public static DateTime NextLessonDateTime { get; private set; }

    /// <summary>
    /// Becomes negative once NextLessonDateTime has passed.
    /// </summary>
    public static TimeSpan TimeLeftForNextLesson => NextLessonDateTime - DateTime.Now;

    public static DailyLessonMetrics LessonMetrics { get; private set; }

    public static TimeSpan ScheduledReminder { get; set; }

    public static ReactiveProperty<DailyLessonStatusCode> StatusCode { get; private set; }

    public static ReactiveProperty<DailyLessonState> State { get; private set; }

    public static IObservable<Unit> LessonStart { get; private set; }

    public static IObservable<Unit> LessonEnd { get; private set; }

    public static IObservable<Unit> NextLessonCountdown { get; private set; }

    public static bool IsStageRunning => DailyLessonStageMenuPage.Instance != null;

    public static bool IsLessonActive => StatusCode.Value == DailyLessonStatusCode.Ongoing;

    public static bool IsPathSelectionPossible => ProfileManager.CurrentInstrument != Instrument.Voice && SingletonBehaviour<ProfileManager>.Instance.Current.MasterLevel >= 1f;

    public static bool CanUserPlayAnotherLesson => SingletonBehaviour<ProfileManager>.Instance.Current.CanAcquireDailyLesson();

    public static bool CanReminderBeScheduled => PlatformDefines.Mobile && !NotificationScheduler.DailyLessonReminderScheduled;

    /// <summary>
    /// The lesson can be played when the feature is on and the lesson is not completed, or when it
    /// is completed but the profile can still take another one.
    /// </summary>
    public static bool CanLessonBePlayed => FeatureToggles.DailyLesson.IsEnabled && (StatusCode.Value != DailyLessonStatusCode.Completed || CanUserPlayAnotherLesson);

    // Methods

    /**
     * Sets current daily lesson state from backend data.
     */
    public static void SetState(object data = null) {
        // Drops the previous stage subscriptions and the pending timer before anything is rebuilt,
        // so neither acts on the new objects.
        Reset();
        DailyLessonRuntimeTracker.Reset();
        DailyLesson.Stages = new List<DailyLessonStage>();
        DailyLesson.TaskRepository = new DailyLessonTaskRepository();
        DailyLesson.LessonMetrics = new DailyLessonMetrics();
        State.Value = DailyLessonState.Setup;

        var response = default(DailyLessonStatusResponse);
        try {
            response = JsonConvert.DeserializeObject<DailyLessonStatusResponse>(JsonConvert.SerializeObject(data));
            // Forced notify makes subscribers react even when the code equals the previous one, so
            // a repeated Completed restarts the timer.
            StatusCode.SetValueAndForceNotify(response.StatusCode);

            if (response.StatusCode == DailyLessonStatusCode.Ongoing) {
                if (response.Metrics != null) {
                    LessonMetrics = response.Metrics;
                }
            }
        } catch {
            // Any exception while reading the response leaves the lesson Available, and the switch
            // below then takes neither branch.
            StatusCode.Value = DailyLessonStatusCode.Available;
        }

        switch (StatusCode.Value) {
            case DailyLessonStatusCode.Ongoing:
                // Total length is the sum of the stage lengths sent by the backend. For example,
                // stages of 5, 10 and 15 minutes give a 30-minute blueprint.
                Blueprint = new DailyLessonBlueprint(TimeSpan.FromMinutes(response.StageStatuses.Sum(x => x.Value.Length.TotalMinutes)));

                foreach (var kvp in response.StageStatuses) {
                    var stage = Blueprint[kvp.Key];
                    stage.Length = kvp.Value.Length;
                    stage.StartPath = kvp.Value.Path;
                    stage.StartRuntime = kvp.Value.Runtime;
                    // A stage whose saved runtime has reached its length cannot be played again:
                    // 10 of 10 minutes gives false, and 4 of 10 gives true.
                    stage.IsPlayable = stage.StartRuntime < stage.Length;
                }

                // Removing the handler before adding it keeps a single handler when SetState runs
                // repeatedly. For a resumed lesson, tasks load only once the menu page opens.
                DailyLessonMenuPage.OpenedEvent -= OnMenuPageOpened;
                DailyLessonMenuPage.OpenedEvent += OnMenuPageOpened;
                break;
            case DailyLessonStatusCode.Completed:
                // Setting StatusCode above has already started the timer, so this changes only
                // the value read back, not the timer's delay.
                NextLessonDateTime = response.NextLessonDateTime;
                break;
        }
    }

    /**
     * Sets blueprint directly (no backend interaction).
     */
    public static void SetBlueprint(DailyLessonExtent blueprint) {
        // Skips the backend. The status becomes Available, so OnReady later schedules spans and
        // starts the lesson.
        Blueprint = new DailyLessonBlueprint(blueprint);
        StatusCode.Value = DailyLessonStatusCode.Available;
        LoadTasks();
    }

    /**
     * Sets selected path for current stage.
     */
    public static void SetPathSelection(SchedulingOption path) {
        // The choice's value is cast to LearnPathType, and the repository stores the enum name.
        var selectedPath = (LearnPathType) path.Value;
        TaskRepository.ChosenPath = selectedPath.ToString();
        CurrentStage.UpdateLearnPath(selectedPath);
    }

    /// <summary>
    /// A song has ended (its end page opens): the running stage stops its clock until its next
    /// task starts.
    /// </summary>
    public static void OnSongEnded() {
        // Does nothing unless the stage page is open and a stage is assigned.
        if (IsStageRunning && CurrentStage != null) {
            CurrentStage.UpdateProgress();
        }
    }

    /// <summary>
    /// A song is started from a song list (PlaylistSongExtensions.Play): the running stage's clock
    /// runs again, as OnSongEnded stopped it.
    /// </summary>
    public static void OnSongStarted() {
        if (IsStageRunning && CurrentStage != null) {
            CurrentStage.UpdateIntroduced();
        }
    }

    /**
     * Pauses the running stage's progress clock.
     */
    public static void SkipNotes() {
        if (IsStageRunning) {
            CurrentStage.Progress.Pause(false);
        }
    }

    /**
     * Resumes the running stage's progress clock.
     */
    public static void SkipChords() {
        if (IsStageRunning) {
            CurrentStage.Progress.Resume();
        }
    }

    /**
     * Handles commands from the application buttons per daily lesson state.
     */
    public static void HandleState() {
        // Advances the end-of-lesson flow one step per button press: End, then Rating, then
        // ReminderScheduling where a reminder can be scheduled, then Done. Other states are left
        // unchanged.
        switch (State.Value) {
            case DailyLessonState.End:
                State.Value = DailyLessonState.Rating;
                break;
            case DailyLessonState.Rating:
                State.Value = CanReminderBeScheduled ? DailyLessonState.ReminderScheduling : DailyLessonState.Done;
                break;
            case DailyLessonState.ReminderScheduling:
                // With a zero or negative reminder nothing is scheduled, but the flow still
                // reaches Done.
                if (ScheduledReminder > TimeSpan.Zero) {
                    NotificationScheduler.ScheduleReminder(PushPermissionContext.DailyLessonReminder, PushPermissionSource.DailyLesson, ScheduledReminder);
                }

                State.Value = DailyLessonState.Done;
                break;
        }
    }

    private static void LoadTasks() {
        // Loading is set before the request, so the page shows the loading menu while tasks
        // arrive; ReadyEvent then calls OnReady.
        State.Value = DailyLessonState.Loading;
        TaskRepository.RequestTasks();
    }

    private static void OnMenuPageOpened() {
        // One-shot handler: it removes itself, so reopening the page does not request tasks again.
        DailyLessonMenuPage.OpenedEvent -= OnMenuPageOpened;
        LoadTasks();
    }

    private static void OnReady() {
        // The flag is true for a new lesson and false when an ongoing lesson resumes.
        Blueprint.InitializePlayList(TaskRepository, StatusCode.Value != DailyLessonStatusCode.Ongoing);

        // Only a fresh lesson schedules its spans and emits Start. A resumed lesson keeps the
        // stage values that SetState restored.
        if (StatusCode.Value == DailyLessonStatusCode.Available) {
            Blueprint.ScheduleSpans();
            State.Value = DailyLessonState.Start;
            StatusCode.Value = DailyLessonStatusCode.Ongoing;
        }

        foreach (var stage in Blueprint.PlayableStageMap) {
            Stages.Add(new DailyLessonStage(stage, TaskRepository, TaskRepository, AdLessonController.Instance));
        }

        AssignCurrentStage();
    }

    private static void AssignCurrentStage() {
        // Picks the first stage not yet concluded; on resume this skips stages finished earlier.
        CurrentStage = Stages.FirstOrDefault(x => !x.IsConcluded.Value);
        if (CurrentStage == null) {
            // With no stage left, End brings up the end menu and Completed starts the next-lesson
            // timer.
            State.Value = DailyLessonState.End;
            StatusCode.Value = DailyLessonStatusCode.Completed;
        } else {
            // Distinct passes each stage state only the first time it appears, and every other
            // state is copied into State.
            disposables.Add(CurrentStage.State.Distinct().Subscribe(x => {
                if (x == DailyLessonState.StageEnd) {
                    // Clearing also disposes this very subscription before moving on, so the
                    // finished stage stops driving State.
                    disposables.Clear();
                    AssignCurrentStage();
                } else {
                    // A stage that enters play with no tasks gets them filled before its state is
                    // published.
                    if (x == DailyLessonState.StagePlay && CurrentStage.Tasks.Count == 0) {
                        CurrentStage.UpdateTasks();
                    }

                    State.Value = x;
                }
            }));
            // Every runtime change of the current stage is recorded together with the lesson
            // metrics.
            disposables.Add(CurrentStage.Progress.Runtime.Subscribe(x => DailyLessonRuntimeTracker.TrackProgress(CurrentStage, LessonMetrics)));
        }
    }

    private static void StartTimerForNextLesson() {
        NextLessonDateTime = DateTime.Now.AddDays(1).Date; // Extra precaution in case backend sends back the wrong time.
        // Example: at 22:30 the next lesson is at 00:00, so the timer fires after 1h30 and
        // SetState runs with no data.
        timerSubscription = Observable.Timer(TimeLeftForNextLesson).Subscribe(x => SetState());
    }

    private static void Reset() {
        disposables.Clear();
        Disposable.SafeDispose(ref timerSubscription);
    }

    public static void UpdateMetrics(int totalEvaluated, int totalSuccessful, int evaluatedChords, int successfulChords) {
        // Needs the LessonMetrics that SetState creates. The totals include chords, so notes are
        // the remainder: 10 evaluated with 3 chords adds 7 notes and 3 chords.
        DailyLesson.LessonMetrics.EvaluatedNotes += totalEvaluated - evaluatedChords;
        DailyLesson.LessonMetrics.SuccessfulNotes += totalSuccessful - successfulChords;
        DailyLesson.LessonMetrics.EvaluatedChords += evaluatedChords;
        DailyLesson.LessonMetrics.SuccessfulChords += successfulChords;
    }
}
