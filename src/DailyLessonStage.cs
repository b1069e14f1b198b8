/*
 * Tracks one daily lesson stage as reactive state. UpdateTasks pulls new tasks from the stage
 * repository and sets WasFed and HasMoreContentAvailable. Those two values, together with the
 * skipped list, drive RanOutOfContent, which drives IsCompleted and then State. Skipping puts the
 * task that was latest before the feed into SkippedTasks, whose add and remove subscriptions lower
 * or raise SkipQuota. CompleteTask gives a skip back. DailyLessonData holds the fixed
 * configuration the constructor copies, so Key, DisplayMode and FeedCount never change after
 * construction.
 */
using Analysis;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Privaren.Models;

/// <summary>
/// This class holds the number of tasks that the user should see from this stage.
/// </summary>
public class DailyLessonStage
{
    // Maximum number of skips (stars) the player is alloted per daily lesson stage.
    const int MaximumSkipQuota = 3;

    /// <summary>
    /// GENERAL PROPERTIES
    /// </summary>
    public StageProgress Progress { get; private set; }
    public ReadOnlyReactiveProperty<DailyLessonState> State { get; private set; }
    public ReactiveCollection<Task> Tasks { get; private set; }
    public ReactiveCollection<Task> CompletedTasks { get; private set; }
    public ReactiveCollection<Task> SkippedTasks { get; private set; }
    public ReactiveCollection<Task> StartedTasks { get; private set; }
    public Task CurrentTask { get; private set; }
    /// <summary>
    /// Null when no task has been fed yet.
    /// </summary>
    public Task LatestTask { get { return Tasks.LastOrDefault(); } }
    /// <summary>
    /// After a feed appends a task, this is the task that was latest before it, and
    /// SkipLatestTaskIfPossible records this one as skipped.
    /// </summary>
    public Task PreviousTask { get { return Tasks.Count > 1 ? Tasks[Tasks.Count - 2] : null; } }
    /// <summary>
    /// Gives -1 while Tasks is empty.
    /// </summary>
    public int LatestTaskIndex { get { return Tasks.Count - 1; } }

    /// <summary>
    /// INITIALIZING PROPERTIES
    /// </summary>
    public DailyLessonKey Key { get; private set; }
    public int MapIndex { get; private set; }
    public string Title { get; private set; }
    public Color Color { get; private set; }
    public DailyLessonDisplayMode DisplayMode { get; private set; }
    public int FeedCount { get; private set; }
    public LearnPathType? Path { get; private set; }
    public bool SupportsPathSelection { get { return Key == DailyLessonKey.Learn; } }
    /// <summary>
    /// Every stage of this lesson offers skipping; CanUserSkip says when (a Learn stage only once
    /// its latest task is completed).
    /// </summary>
    public BoolReactiveProperty SupportsContentSkipping { get; private set; }

    /// <summary>
    /// PROPERTIES REQUIRED FOR TRANSITIONS
    /// </summary>
    public ReadOnlyReactiveProperty<bool> IsCompleted { get; private set; }
    public ReadOnlyReactiveProperty<bool> RanOutOfContent { get; private set; }
    public ReadOnlyReactiveProperty<bool> CanUserSkip { get; private set; }

    /// <summary>
    /// OTHER PROPERTIES
    /// </summary>
    public BoolReactiveProperty WasFed { get; private set; }
    public BoolReactiveProperty HasMoreContentAvailable { get; private set; }

    public BoolReactiveProperty IsIntroduced { get; set; }
    public BoolReactiveProperty IsConcluded { get; set; }
    public BoolReactiveProperty RequiresPathSelection { get; set; }

    public BoolReactiveProperty HasUserSkippedCurrentTask { get; set; }

    public IntReactiveProperty SkipQuota { get; private set; }

    /// <summary>
    /// Controls whether or not user stage panel has star to the right indicating current stage in learn steps that requires stars
    /// </summary>
    bool mShouldAnnotateStarRequirement = false;
    public bool ShouldAnnotateStarRequirement
    {
        // The flag is stored inverted, so setting false suppresses the star and setting true
        // allows it again. The star shows only for Learn stages whose latest task
        // learnStepCompletions reports as completed.
        get { return Key == DailyLessonKey.Learn && learnStepCompletions.GetCompletion(LatestTask).IsCompleted && !mShouldAnnotateStarRequirement; }
        set { mShouldAnnotateStarRequirement = !value; }
    }

    /// <summary>
    /// Supplies new tasks and reports whether more are left today. Only UpdateTasks uses it.
    /// </summary>
    DailyLessonTaskRepository dailyLessonStageChecker = null;
    DailyLessonTaskRepository learnStepCompletions = null;
    /// <summary>
    /// Its ShowFeedbackToUser stream is one input of IsCompleted.
    /// </summary>
    IPlaytimeManager resultFeedbackSignal = null;

    public DailyLessonStage(DailyLessonData data, DailyLessonTaskRepository stageChecker, DailyLessonTaskRepository learnStepCompletions, IPlaytimeManager _resultFeedbackSignal)
    {
        dailyLessonStageChecker = stageChecker;
        this.learnStepCompletions = learnStepCompletions;
        resultFeedbackSignal = _resultFeedbackSignal;

        Key = data.Key;
        MapIndex = data.MapIndex;
        Title = data.Title;
        Color = data.Color;
        DisplayMode = data.DisplayMode;
        FeedCount = data.FeedCount;
        Path = data.StartPath;
        Progress = new StageProgress(data.Length, data.StartRuntime);

        Tasks = new ReactiveCollection<Task>();
        CompletedTasks = new ReactiveCollection<Task>();
        SkippedTasks = new ReactiveCollection<Task>();
        StartedTasks = new ReactiveCollection<Task>();

        // ShouldRequirePathSelection reads Key and Path, so both must be assigned above before
        // this line runs.
        RequiresPathSelection = new BoolReactiveProperty(ShouldRequirePathSelection());

        // These start true so that RanOutOfContent starts false until the first UpdateTasks
        // reports real values.
        HasMoreContentAvailable = new BoolReactiveProperty(true);
        HasUserSkippedCurrentTask = new BoolReactiveProperty(true);
        WasFed = new BoolReactiveProperty(true);
        
        // A stage that already has runtime counts as introduced, which skips StageIntro.
        IsIntroduced = new BoolReactiveProperty(Progress.HasRuntime.Value);

        // Passing true makes the count stream emit the current count at once, so CombineLatest has
        // a first value. For example, one pending skipped task keeps this false even when no
        // content is left.
        RanOutOfContent = Observable.CombineLatest(
            SkippedTasks.ObserveCountChanged(true),
            HasMoreContentAvailable,
            WasFed,
            (skippedTaskCount, hasMoreContentAvailable, wasFed) =>
            {
                if (!hasMoreContentAvailable && skippedTaskCount == 0 && !wasFed)
                {
                    Debug.LogWarningFormat("[DailyLessonStage] Stage '{0}' ran out of content!", Key);
                    return true;
                }

                return false;
            }
        ).ToReadOnlyReactiveProperty();

        // For example, a completion of 0.96 completes the stage. Running out of content, or
        // ShowFeedbackToUser being false, also completes it regardless of progress.
        IsCompleted = Observable.CombineLatest(
            Progress.Completion,
            RanOutOfContent,
            resultFeedbackSignal.ShowFeedbackToUser,
            (completion, runOutOfContent, showFeedbackToUser) => completion >= 0.95f || runOutOfContent || (!showFeedbackToUser)
        ).ToReadOnlyReactiveProperty();

        // Takes a snapshot only; it is not bound to IsCompleted afterwards, so a completed stage
        // stays in StageConclusion until something sets it.
        IsConcluded = new BoolReactiveProperty(IsCompleted.Value);

        // The checks are in priority order. For example, a completed stage that still requires
        // path selection gives StageConclusion, not PathSelection. DistinctUntilChanged drops
        // repeated results when an input changes but the resulting state does not.
        State = Observable.CombineLatest(
            Progress.HasRuntime,
            IsCompleted,
            IsIntroduced,
            IsConcluded,
            RequiresPathSelection,
            (hasRuntime, stageCompleted, isIntroduced, isConcluded, requiresPathSelection) =>
            {
                if (!hasRuntime && !isIntroduced)
                {
                    return DailyLessonState.StageIntro;
                }

                if (stageCompleted)
                {
                    return isConcluded ? DailyLessonState.StageEnd : DailyLessonState.StageConclusion;
                }

                if (requiresPathSelection)
                {
                    return DailyLessonState.PathSelection;
                }

                return DailyLessonState.StagePlay;
            }
        ).DistinctUntilChanged().ToReadOnlyReactiveProperty();

        SupportsContentSkipping = new BoolReactiveProperty(true);
        SkipQuota = new IntReactiveProperty(MaximumSkipQuota);
        // For non-Learn stages the first condition is always true. In Unit display mode only that
        // condition counts, and quota, remaining content and task count are ignored. Otherwise a
        // skip needs content left, a quota above 0 and at least one task.
        CanUserSkip = Observable.CombineLatest(
            HasMoreContentAvailable,
            SkipQuota,
            Tasks.ObserveCountChanged(true),
            (_hasMoreContentAvailable, skipQuota, taskCount) =>
            {
                bool noFirstLearnLesson = Key != DailyLessonKey.Learn || (LatestTask != null && LatestTask.IsCompleted);
                var tempCanUserSkip = noFirstLearnLesson && _hasMoreContentAvailable && skipQuota > 0;
                return DisplayMode == DailyLessonDisplayMode.Unit ? noFirstLearnLesson : tempCanUserSkip && taskCount > 0;
            }
        ).DistinctUntilChanged().ToReadOnlyReactiveProperty();

        // Each skipped task costs one skip, and each removal returns one. AdjustQuota clamps both
        // changes.
        SkippedTasks.ObserveAdd().Subscribe(_ =>
        {
            AdjustQuota(-1);
        });
        SkippedTasks.ObserveRemove().Subscribe(_ =>
        {
            AdjustQuota(+1);
        });
    }

    /// <summary>
    /// Only Learn stages without a chosen path ask for one, and only when DailyLesson allows path
    /// selection.
    /// </summary>
    bool ShouldRequirePathSelection()
    {
        return SupportsPathSelection && !Path.HasValue && DailyLesson.IsPathSelectionPossible;
    }

    public void UpdateProgress()
    {
        // The pause is told whether content ran out.
        Progress.Pause(RanOutOfContent.Value);
    }

    public void UpdateIntroduced()
    {
        // Needs at least one task, because LatestTask is null on an empty list. Progress stays
        // paused while a tutorial video is the latest task.
        if (LatestTask.Type != "tutorial_video")
        {
            Progress.Resume();
        }
    }

    public bool UpdateTasks()
    {
        // This must be done before CreateTasks() because otherwise
        //   - A previously path-less stage which won't need path selection after
        //     this call would try to generate a task list built with path=null now
        //
        RequiresPathSelection.Value = ShouldRequirePathSelection();
        if (RequiresPathSelection.Value)
        {
            // Nothing is fetched, and WasFed and HasMoreContentAvailable keep their old values.
            return false;
        }

        IList<Task> tasks = dailyLessonStageChecker.GetNewTasksToday(Key, FeedCount);
        // This assignment records whether the feed returned anything. An empty list sets WasFed to
        // false and adds nothing.
        if (WasFed.Value = tasks.Count > 0)
        {
            foreach (var task in tasks)
            {
                Tasks.Add(task);
            }
        }

        // Refreshed even when this feed was empty, so RanOutOfContent can become true.
        HasMoreContentAvailable.Value =  dailyLessonStageChecker.DoesHaveTaskForToday(Key);
        return WasFed.Value;
    }

    /// <summary>
    /// Returns false when skipping is not allowed or the feed brings no task. A failed feed still
    /// updates WasFed and HasMoreContentAvailable.
    /// </summary>
    public bool SkipLatestTaskIfPossible()
    {
        if (!CanUserSkip.Value || !UpdateTasks())
        {
            return false;
        }

        // For example, Tasks [A] fed B becomes [A, B], so A is skipped and SkipQuota drops from 3
        // to 2.
        SkippedTasks.Add(PreviousTask);
        return true;
    }

    public void UpdateLearnPath(LearnPathType path)
    {
        // Tasks are refetched when an already chosen path changes, or when the latest task's
        // mission category differs from the new path's name. A first choice with no tasks fetches
        // nothing here.
        bool shouldUpdateTasks = Path.HasValue && Path != path;
        shouldUpdateTasks |= Tasks.LastOrDefault()?.ParentMission != null &&
                            Tasks.LastOrDefault().ParentMission.Category != path.ToString();

        // Path is set before UpdateTasks, so ShouldRequirePathSelection there returns false and
        // the fetch goes ahead.
        Path = path;
        RequiresPathSelection.Value = false;

        if (shouldUpdateTasks)
        {
            UpdateTasks();
        }
    }

    public void UpdateCurrentTask(Task task)
    {
        // Each task is listed once, however often it becomes current.
        if (!StartedTasks.Contains(task))
        {
            StartedTasks.Add(task);
        }

        CurrentTask = task;
    }

    public void CompleteTask(Task task)
    {
        if (!CompletedTasks.Contains(task))
        {
            CompletedTasks.Add(task);
        }

        // Completing the most recently skipped task while content remains returns a skip directly
        // and leaves it in SkippedTasks.
        if (PreviousTask != null && task.Id == PreviousTask.Id && HasMoreContentAvailable.Value)
        {
            AdjustQuota(+1);
        }
        else
        {
            // Removing a task that is not in SkippedTasks raises no remove event, so the quota
            // does not change.
            SkippedTasks.Remove(task);
        }
    }

    /// <summary>
    /// Completes the stage's task with the given id; an id of no task in this stage changes nothing.
    /// </summary>
    public void MarkTaskComplete(string taskId)
    {
        var task = Tasks.FirstOrDefault(t => t.Id == taskId);
        if (task != null)
        {
            CompleteTask(task);
        }
    }

    public void ClearTasks()
    {
        // Only Tasks is emptied, and the completed, skipped and started lists stay. With no tasks,
        // CanUserSkip becomes false outside Unit mode.
        Tasks.Clear();
    }

    /// <summary>Keeps a picture of the screen as the stage shows it now, one file a stage.</summary>
    public void SaveScreenshot()
    {
        Application.CaptureScreenshot(string.Format("DailyLesson{0}.png", Key));
    }

    void AdjustQuota(int amount)
    {
        // For example, 3 + 1 stays 3 and 0 - 1 stays 0.
        SkipQuota.Value = Mathf.Clamp(SkipQuota.Value + amount, 0, MaximumSkipQuota);
    }
}

/// <summary>
/// This class holds the fixed data required to instantiate a daily lesson stage.
/// </summary>
public class DailyLessonData
{
    public DailyLessonKey Key { get; private set; }
    public int Weight { get; private set; }

    public string Title { get; private set; }
    public Color Color { get; private set; }

    public DailyLessonDisplayMode DisplayMode { get; private set; }

    public int FeedCount { get; private set; }

    public TimeSpan Length { get; set; }
    public TimeSpan StartRuntime { get; set; }

    public LearnPathType? StartPath { get; set; }

    public int? Variant { get; set; }

    public bool IsPlayable { get; set; }
    public int MapIndex { get; set; }

    /// <summary>
    /// A new dictionary is built on each read. For example, a 90-second length gives "length" =
    /// 90.0, and "variant" is added only when one is set.
    /// </summary>
    public Dictionary<string, object> DataSignature {
        get {
            var dict = new Dictionary<string, object>()
            {
                { "key", Key.ToString() },
                { "length", Length.TotalSeconds },
            };

            if (Variant != null)
            {
                dict.Add("variant", (int)Variant);
            }

            return dict;
        }
    }

    /// <summary>
    /// Length, StartRuntime, StartPath and MapIndex are left for callers to set afterwards.
    /// </summary>
    public DailyLessonData(DailyLessonKey key, int weight, string title, Color color, int? variant = null)
    {
        Key = key;
        Weight = weight;

        Title = title;
        Color = color;
        Variant = variant;

        IsPlayable = true;

        DisplayMode = CreateDefaultDisplayMode();

        FeedCount = 1;
    }

    private static DailyLessonDisplayMode CreateDefaultDisplayMode()
    {
        // The cast requires the engagement variable to hold a bool. True selects Unit mode, and
        // anything else selects None.
        return (bool)VariableDeclarations.Engagement.GuidedLessonUnitMode ? DailyLessonDisplayMode.Unit : DailyLessonDisplayMode.None;
    }
}
