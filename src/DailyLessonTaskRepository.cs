/*
 * Supplies and tracks the tasks for each daily-lesson stage. Initialization creates a
 * QuestSequenceManager for each playable stage in the blueprint except Learn and fetches their
 * songs. The Learn stage instead takes its next task from the mission list on the selected or
 * current syllabus path. The repository also owns one DailyLessonTaskCompletion per task id,
 * aliased by song id for song tasks, and disposes them all. stageTaskProviders is null until
 * InitializationRoutine has run, so provider-based lookups need initialization first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Privaren.Models;

public class DailyLessonTaskRepository : IDisposable
{
    private static readonly YLog log = new YLog("GuidedLessonTaskRepository", YLog.Level.Info);

    /// <summary>
    /// Once true, InitializationRoutineInner returns immediately on later subscriptions.
    /// </summary>
    private readonly ReactiveProperty<bool> isLoaded = new ReactiveProperty<bool>();    
    private Dictionary<DailyLessonKey, QuestSequenceManager> stageTaskProviders;
    /// <summary>
    /// Id of the last task picked with resetTimer set; it becomes the default exclusion for the
    /// next Learn lookup.
    /// </summary>
    private string lastTaskId;
    /// <summary>
    /// Holds both task ids and, for song tasks, song ids, each pointing to the same completion
    /// object.
    /// </summary>
    private readonly Dictionary<string, DailyLessonTaskCompletion> taskIdToCompletion = new Dictionary<string, DailyLessonTaskCompletion>();
    
    public DailyLessonTaskRepository()
    {
    }

    /// <summary>Raised when a repository has loaded the tasks that RequestTasks asked for.</summary>
    public static event Action ReadyEvent;

    /// <summary>The learning path the player chose for the lesson (its name), if any.</summary>
    public string ChosenPath { get; set; }

    public MissionCategory? SelectedSyllabusPath { get; set; }

    public string StartedTaskId { get; set; }

    public bool IsLoaded { get { return isLoaded.Value; } }

    public IObservable<bool> Loaded { get { return isLoaded; } }
    
    public IObservable<Unit> InitializationRoutine()
    {
        // Defer runs the work per subscription, so nothing loads until the result is subscribed
        // to.
        return Observable.Defer(InitializationRoutineInner);
    }

    /// <summary>Loads the stages' tasks, then raises ReadyEvent.</summary>
    public void RequestTasks()
    {
        // The item value is ignored; ReadyEvent fires only on completion. It is static, so every
        // handler hears any repository finish.
        InitializationRoutine().Subscribe(_ => { }, () =>
        {
            if (ReadyEvent != null)
            {
                ReadyEvent();
            }
        });
    }

    /// <summary>The completion that keeps a task's progress for the daily lesson.</summary>
    public DailyLessonTaskCompletion ProvideDataForProperty(Task task)
    {
        return GetCompletion(task);
    }

    public bool DoesHaveTaskForToday(DailyLessonKey stage)
    {
        // The Learn lookup here passes false, so it leaves lastTaskId and the last mission clicked
        // unchanged.
        if (stage == DailyLessonKey.Learn)
        {
            return TryGetTaskInDailyListOrActiveMissions(false) != null;
        }
        return stageTaskProviders.ContainsKey(stage) && stageTaskProviders[stage].HasContent;
    }

    public IList<Task> GetNewTasksToday(DailyLessonKey stage, int count)
    {
        // Learn never has a provider, so it reaches the branch below, which yields at most one
        // task and records it as the last one picked. Any other stage without a provider gets an
        // empty list.
        if (stageTaskProviders.ContainsKey(stage))
        {
            return stageTaskProviders[stage].ExtractSongs(count).Cast<Task>().ToList();
        }
        else if (stage == DailyLessonKey.Learn)
        {
            var taskInDailyList = TryGetTaskInDailyListOrActiveMissions(true);
            if (taskInDailyList != null)
            {
                return new List<Task> { taskInDailyList };
            }
        }
        return new List<Task>();
    }
    
    public DailyLessonTaskCompletion GetTaskCompletionFromId(string taskId)
    {
        DailyLessonTaskCompletion completion;
        // The result is null for an unknown id; a song id alias also matches.
        this.taskIdToCompletion.TryGetValue(taskId, out completion);
        return completion;
    }

    public DailyLessonTaskCompletion GetCompletion(Task task)
    {
        if (!taskIdToCompletion.ContainsKey(task.Id))
        {
            // The completion is built with the stage current at first sight; later calls reuse it
            // even after the stage changes.
            taskIdToCompletion.Add(task.Id, new DailyLessonTaskCompletion(task, DailyLesson.CurrentStage.Key));
        }

        if (task is SongTask)
        {
            // The song id alias is rewritten on every call, so it points at the most recent task
            // seen for that song.
            this.taskIdToCompletion[((SongTask)task).SongId] = this.taskIdToCompletion[task.Id]; 
        }

        return taskIdToCompletion[task.Id];
    }

    public string GetSongIdentifier()
    {
        return string.Format("DailyLesson-{0}", GetContentSource(DailyLesson.CurrentStage.Key));
    }

    public IEnumerable<MissionCategory> GetBaseSyllabusPaths()
    {
        // Keeps the categories for which the Learn lookup, without recording a task, finds none.
        return MissionProgress.GetAllCategories().Where(p => TryGetTaskInDailyListOrActiveMissions(p, false) == null);
    }

    public void Dispose()
    {
        foreach (var completed in taskIdToCompletion)
        {
            completed.Value.Dispose();
        }
    }

    private string GetContentSource(DailyLessonKey stage)
    {
        switch (stage)
        {
            case DailyLessonKey.Learn:
                return "Syllabus";

            default:
                return stageTaskProviders[stage].ContentSourceForAnalytics;
        }
    }

    private Task TryGetTaskInDailyListOrActiveMissions(bool resetTimer)
    {
        // A selected syllabus path overrides the player's current mission category.
        return TryGetTaskInDailyListOrActiveMissions(SelectedSyllabusPath ?? MissionProgress.GetCurrentCategory(), resetTimer);
    }

    private Task TryGetTaskInDailyListOrActiveMissions(MissionCategory currentPath, bool resetTimer = false, string excludeTaskId = null)
    {
        // Only the search again for a skipped song passes an exclusion.
        bool isRetry = excludeTaskId != null;
        // Without an explicit exclusion, the last recorded task is excluded by default.
        excludeTaskId = excludeTaskId ?? lastTaskId;

        Mission dailyList = MissionProgress.GetFurthestMission(currentPath, false);
        Task task;
        if (excludeTaskId == null)
        {
            // With nothing to exclude, the next task not among the used song ids is preferred,
            // falling back to the task at the list's next index.
            task = MissionProgress.FindNextTask(dailyList, QuestSequenceManager.UsedSongIds, null)
                ?? dailyList.GetTask(dailyList.GetNextTaskIndex());
        }
        else
        {
            int currentIndex = dailyList.GetNextTaskIndex();
            MissionCategory taskPath = MissionProgress.GetTaskCategory(excludeTaskId);
            bool hasPathChanged = currentPath != taskPath;
            // While on the same path with a valid index, the list's current task is used (unless it is
            // the one excluded); after a path change the task is looked up by id instead.
            if (!hasPathChanged && currentIndex != -1 && dailyList.Tasks[currentIndex].Id != excludeTaskId)
            {
                task = dailyList.Tasks[currentIndex];
            }
            else
            {
                task = MissionProgress.GetFollowingTask(excludeTaskId, dailyList.Category);
            }
        }

        // Only a found task with resetTimer set is recorded, both here and as the last mission
        // clicked.
        if (task != null && resetTimer)
        {
            lastTaskId = task.Id;
            PrivarenSettings.LastMissionClicked = task.ParentMission.Id;
        }

        var song = task as SongTask;
        if (song != null)
        {
            // The genre preference is applied to every song task before it is returned.
            song.SetGenre(GenrePreferences.Genre);
            if (!isRetry && song.IsCompleted && taskIdToCompletion.ContainsKey(song.SongId))
            {
                // A completed song already tracked this session is skipped by searching again, once,
                // with it excluded. If nothing else is found, it is returned anyway.
                return TryGetTaskInDailyListOrActiveMissions(currentPath, resetTimer, task.Id) ?? task;
            }
        }

        return task;
    }
    
    private void InitializeStageTaskProviders()
    {
        stageTaskProviders = new Dictionary<DailyLessonKey, QuestSequenceManager>();

        // Learn is left out because its tasks come from the mission list, not from a provider.
        var stagesWithTaskProvider = DailyLesson.Blueprint.PlayableStageMap
            .Select(kv => kv.Key)
            .Where(s => s != DailyLessonKey.Learn);

        foreach (var stage in stagesWithTaskProvider)
        {
            var stageInfo = DailyLesson.Blueprint[stage];
            stageTaskProviders.Add(stage, CreateStageTaskProvider(stage, stageInfo.Length));
        }
    }

    private static QuestSequenceManager CreateStageTaskProvider(DailyLessonKey stage, TimeSpan stageLength)
    {
        QuestSequenceManager.ContentSource group;
        // For example, 7.5 minutes gives 7 songs, 2 minutes is raised to 3, and 25 minutes is
        // capped at 10.
        int totalItemCount = Mathf.Clamp((int)stageLength.TotalMinutes, MinStageSongCount, MaxStageSongCount); // an estimate for the required song count
        int minSongPartCount = 2;
        int songPartScoreThreshold = 0;
        float receivedStarsToInsertExtraSong = 4f;
        // WarmUp draws on completed songs with a threshold of -1, and Explore on songs missing
        // gold stars with a threshold of 1. Any other playable stage throws, so initialization
        // fails for it.
        switch (stage)
        {
            case DailyLessonKey.WarmUp:
                group = QuestSequenceManager.ContentSource.CompletedSongs;
                songPartScoreThreshold = -1;
                break;

            case DailyLessonKey.Explore:
                group = QuestSequenceManager.ContentSource.MissingGoldStars;
                songPartScoreThreshold = 1;
                break;

            default:
                throw new NotImplementedException(
                    string.Format("[DailyLessonTaskRepository] There's no playlist defined for the stage '{0}.", stage));
        }

        return new QuestSequenceManager(
            group, totalItemCount, minSongPartCount, songPartScoreThreshold, receivedStarsToInsertExtraSong);
    }

    private IObservable<Unit> InitializationRoutineInner()
    {
        if (IsLoaded)
        {
            return Observable.ReturnUnit();
        }
        InitializeStageTaskProviders();

        // With no provider stages, loading is marked done at once.
        if (stageTaskProviders.Count == 0)
        {
            isLoaded.Value = true;
            return Observable.ReturnUnit();
        }

        // Fetches run together through Merge. An exception is logged as a warning and replaced by
        // one unit, so loading still completes. Last waits for the final item before the loaded
        // flag is set.
        return Observable.Merge(stageTaskProviders.Select(kv => kv.Value.FetchSongs()))
            .Catch<Unit, Exception>(exception =>
            {
                log.Warning(exception.Message);
                return Observable.ReturnUnit();
            })
            .Last()
            .DoOnCompleted(() => isLoaded.Value = true);
    }
    
    /// <summary>
    /// Bounds for the per-stage song estimate clamped in CreateStageTaskProvider.
    /// </summary>
    private const int MinStageSongCount = 3;
    private const int MaxStageSongCount = 10;
}
