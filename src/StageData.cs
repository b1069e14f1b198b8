using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

/// <summary>
/// Holds the runtime state of one lesson stage; derived flags are reactive, so views subscribe to
/// them instead of polling.
/// </summary>
public class StageData
{
    /// <summary>
    /// The skip quota starts at this value and ChangeSkipQuotaBy never lets it go above it or below
    /// zero.
    /// </summary>
    const int DefaultSkipQuota = 3;

    public StageData(StageConfiguration config)
    {
        Key = config.Key;
        MapIndex = config.MapIndex;
        Title = config.Title;
        Color = config.Color;
        DisplayMode = config.DisplayMode;
        FeedCount = config.FeedCount;
        Path = config.StartPath;

        // Create progress
        Progress = new StageProgress(config.Length, config.StartRuntime);

        // Create reactive collections
        Tasks = new ReactiveCollection<TaskData>();
        CompletedTasks = new ReactiveCollection<TaskData>();
        SkippedTasks = new ReactiveCollection<TaskData>();
        StartedTasks = new ReactiveCollection<TaskData>();
        
        // Create reactive properties
        RequiresPathSelection = new BoolReactiveProperty(CheckPathSelectionRequirement());
        // HasMoreContentAvailable and WasFed start true so RanOutOfContent stays false until
        // FeedTasks reports a real result.
        HasMoreContentAvailable = new BoolReactiveProperty(true);
        HasUserSkippedCurrentTask = new BoolReactiveProperty(true);
        WasFed = new BoolReactiveProperty(true);
        IsIntroduced = new BoolReactiveProperty(Progress.HasRuntime.Value); // Intro will be skipped if stage was already played
        
        // ObserveCountChanged(true) emits the current count at once, so this is evaluated
        // immediately rather than after the first skip.
        RanOutOfContent = Observable.CombineLatest(
            SkippedTasks.ObserveCountChanged(true),
            HasMoreContentAvailable,
            WasFed,
            (s, c, f) => {
                // Out of content only when the last feed returned nothing, the repository has
                // nothing left for this key, and no task is skipped.
                if (!f && s == 0 && !c) {
                    Debug.LogWarningFormat("[DailyLessonStage] Stage '{0}' ran out of content!", Key);
                    return true;
                }
                return false;
            }).ToReadOnlyReactiveProperty();
        
        // Completed at 95% progress, when out of content, or whenever ShowFeedbackToUser is false.
        IsCompleted = Observable.CombineLatest(
            Progress.Completion,
            RanOutOfContent,
            SharedServices.Instance.ShowFeedbackToUser,
            (c, r, f) => c >= StageProgress.MinCompletionForAutoStageSkipping
                        || r || !f
            ).ToReadOnlyReactiveProperty();

        // Seeded once from IsCompleted, so a stage already complete on creation goes straight to
        // ConclusionReward; later IsCompleted changes do not update it.
        IsConcluded = new BoolReactiveProperty(IsCompleted.Value);

        // Precedence: intro beats completion, completion beats path selection. A stage with zero
        // runtime that was never introduced shows StageIntro even if completed.
        State = Observable
            .CombineLatest(
                Progress.HasRuntime,
                IsCompleted,
                IsIntroduced,
                IsConcluded,
                RequiresPathSelection,
                (rt, c, i, s, p) => {
                    if(!rt && !i) {
                        return DailyLessonStageState.StageIntro;
                    }
                    if(c) {
                        return s ? DailyLessonStageState.ConclusionReward : DailyLessonStageState.StageConclusion;
                    }
                    return p ? DailyLessonStageState.PathSelection : DailyLessonStageState.StagePlay;
                    })
            .DistinctUntilChanged()
            .ToReadOnlyReactiveProperty();

        // Create skip quota
        SkipQuota = new IntReactiveProperty(DefaultSkipQuota);

        CanUserSkip = Observable
            .CombineLatest(
                HasMoreContentAvailable,
                SkipQuota,
                Tasks.ObserveCountChanged(true),
                (more, quota, taskCount) => {
                    // LatestTask is read only when one of the three sources emits; completing that
                    // task does not by itself re-evaluate this.
                    var requiredTaskCompleted = Key != StageKey.Learn
                            || (LatestTask != null && LatestTask.IsCompleted);
                    return requiredTaskCompleted 
                            && more && quota > 0 && taskCount > 0;
                    })
            .DistinctUntilChanged()
            .ToReadOnlyReactiveProperty();
            
        // Track skipped tasks
        SkippedTasks.ObserveAdd().Subscribe(_ =>
        {
            // Every skipped task spends one quota point, and removing it from SkippedTasks refunds
            // the point.
            ChangeSkipQuotaBy(-1);
        });
        
        SkippedTasks.ObserveRemove().Subscribe(_ =>
        {
            ChangeSkipQuotaBy(1);
        });
    }

    #region Properties 
    public StageProgress Progress { get; private set; }

    public ReadOnlyReactiveProperty<DailyLessonStageState> State { get; private set; }

    public ReactiveCollection<TaskData> Tasks { get; private set; }

    public ReactiveCollection<TaskData> CompletedTasks { get; private set; }

    public ReactiveCollection<TaskData> SkippedTasks { get; private set; }

    public ReactiveCollection<TaskData> StartedTasks { get; private set; }

    public TaskData CurrentTask { get; private set; }

    /// <summary>
    /// Null while Tasks is empty.
    /// </summary>
    public TaskData LatestTask => Tasks.LastOrDefault();

    /// <summary>
    /// Second-to-last task; null with fewer than two tasks.
    /// </summary>
    public TaskData PreviousTask => Tasks.Count > 1 ? Tasks[Tasks.Count - 2] : null;

    /// <summary>
    /// -1 while Tasks is empty.
    /// </summary>
    public int LatestTaskIndex => Tasks.Count - 1;

    /// <summary>
    /// Stage identifier
    /// </summary>
    public StageKey Key { get; private set; }

    /// <summary>
    /// Player map index at which this stage will be displayed
    /// </summary>
    public int MapIndex { get; private set; }

    /// <summary>
    /// Stage title
    /// </summary>
    public string Title { get; private set; }

    /// <summary>
    /// Stage color
    /// </summary>
    public Color Color { get; private set; }

    /// <summary>
    /// Stage display mode
    /// </summary>
    public DailyLessonStageDisplayMode DisplayMode { get; private set; }

    /// <summary>
    /// Feed count (for carousel mode, how many tasks to push at once)
    /// </summary>
    public int FeedCount { get; private set; }

    /// <summary>
    /// Current stage path
    /// </summary>
    public StagePath? Path { get; private set; }

    /// <summary>
    /// Only the Learn stage offers path selection.
    /// </summary>
    public bool SupportsPathSelection => Key == StageKey.Learn;

    /// <summary>
    /// Signals if stage can be considered completed.
    /// Stage can be completed if its timer finished countdown
    /// or stage ran out of content.
    /// </summary>
    /// <value><c>true</c> if is completed; otherwise, <c>false</c>.</value>
    public ReadOnlyReactiveProperty<bool> IsCompleted { get; private set; }

    /// <summary>
    /// Signals if stage will end the moment it is out of content
    /// </summary>
    public ReadOnlyReactiveProperty<bool> RanOutOfContent { get; private set; }

    /// <summary>
    /// Signals if user is allowed to skip stage content
    /// </summary>
    public ReadOnlyReactiveProperty<bool> CanUserSkip { get; private set; }

    /// <summary>
    /// Signals that stage was fed tasks before first <see cref="DailyLessonHandler.FetchData" /> call
    /// </summary>
    /// <value><c>true</c> if was fed; otherwise, <c>false</c>.</value>
    public BoolReactiveProperty WasFed { get; private set; }

    /// <summary>
    /// Signals if stage has more tasks to feed
    /// </summary>
    /// <value><c>true</c> if has more content; otherwise, <c>false</c>.</value>
    public BoolReactiveProperty HasMoreContentAvailable { get; private set; }

    /// <summary>
    /// Signals if stage introduction was played
    /// </summary>
    /// <value><c>true</c> if is introduced; otherwise, <c>false</c>.</value>
    public BoolReactiveProperty IsIntroduced { get; set; }

    public BoolReactiveProperty IsConcluded { get; set; }

    /// <summary>
    /// Signals if stage path selection is required
    /// </summary>
    /// <value><c>true</c> if path selection required; otherwise, <c>false</c>.</value>
    public BoolReactiveProperty RequiresPathSelection { get; set; }

    /// <summary>
    /// Signals if user has skipped current task
    /// </summary>
    /// <value><c>true</c> if has user skipped task; otherwise, <c>false</c>.</value>
    public BoolReactiveProperty HasUserSkippedCurrentTask { get; set; }

    /// <summary>
    /// Stage skip quota
    /// </summary>
    public IntReactiveProperty SkipQuota {get; private set;}
    #endregion

    /// <summary>
    /// Pauses stage progress, forcing completion if stage ran out of content
    /// </summary>
    public void UpdateProgress()
    {
        // When out of content, the remaining time is consumed so the stage completes.
        Progress.Pause(RanOutOfContent.Value);
    }

    /// <summary>
    /// Resumes stage progress unless the latest task is a tutorial video
    /// </summary>
    public void ExtendProgressTime()
    {
        // Requires at least one task; LatestTask is null on an empty list.
        if (LatestTask.Type != "tutorial_video")
        {
            Progress.Resume();
        }
    }

    /// <summary>
    /// Retrieves tasks and adds them to tasks list for this stage
    /// </summary>
    /// <returns><c>true</c>, if was fed, <c>false</c> otherwise.</returns>
    public bool FeedTasks()
    {
        // Check if path selection is required
        RequiresPathSelection.Value = CheckPathSelectionRequirement();

        if (RequiresPathSelection.Value)
        {
            // Returns before touching the repository, so WasFed and HasMoreContentAvailable keep
            // their previous values.
            return false; // There is no content to fetch, should wait for path selection
        }

        var taskResult = InteractiveContent.TaskRepository.PopNext(Key, FeedCount);

        // WasFed records whether this particular feed produced any task, and is set false on an
        // empty result.
        if (WasFed.Value = taskResult.Count > 0)
        {
            foreach (var t in taskResult)
            {
                Tasks.Add(t);
            }
        }

        // Read after the pop, so it reflects what remains for the next feed.
        HasMoreContentAvailable.Value = InteractiveContent.TaskRepository.HasAny(Key);

        return WasFed.Value;
    }

    public bool SkipContent()
    {
        // The next task is fed first. With tasks [A, B], feeding adds C and PreviousTask B is the
        // one marked skipped. If the feed fails, nothing is skipped and the quota is unchanged.
        if(!CanUserSkip.Value || !FeedTasks()) {
            return false;
        }
        
        SkippedTasks.Add(PreviousTask);
        return true;
    }

    public void SelectPath(StagePath path)
    {
        // True only when switching from one chosen path to another; a first selection does not
        // feed here.
        var changes = Path.HasValue && Path.Value != path;

        // Update stage path
        Path = path;

        // Mark path selection as complete
        RequiresPathSelection.Value = false;

        // Update content accordingly to stage path if user has switched paths
        if(changes)
        {
            FeedTasks();
        }
    }

    /// <summary>
    /// StartedTasks holds each task once; CurrentTask is updated even for a task already started.
    /// </summary>
    public void MarkTaskAsStarted(TaskData task)
    {
        // Add task to list if it is not there
        if(!StartedTasks.Contains(task)) {
            StartedTasks.Add(task);
        }

        CurrentTask = task;
    }

    public void MarkTaskAsCompleted(TaskData task)
    {
        if (!CompletedTasks.Contains(task))
        {
            CompletedTasks.Add(task);
        }
        
        // If previous task was completed and there is more content, skip quota is restored
        if(PreviousTask != null && task.Id == PreviousTask.Id && HasMoreContentAvailable.Value) {
            ChangeSkipQuotaBy(1);
        } else {
            SkippedTasks.Remove(task);
        }
    }

    public void ClearTasks()
    {
        // Only Tasks is cleared; completed, skipped and started lists are kept.
        Tasks.Clear();
    }

    void ChangeSkipQuotaBy(int cost)
    {
        // Clamped to 0..3: a refund at 3 stays 3, a skip at 0 stays 0.
        SkipQuota.Value = Mathf.Clamp(SkipQuota.Value + cost, 0, DefaultSkipQuota);
    }

    bool CheckPathSelectionRequirement()
    {
        // Requires the Learn stage, no path chosen yet, and content that allows a choice.
        var result = SupportsPathSelection && !Path.HasValue;
        return result ? InteractiveContent.IsPathSelectionPossible : false;
    }
}
