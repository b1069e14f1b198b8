/*
 * Tracks one task's progress within a daily lesson and signals every change through Updating.
 * Progress arrives from three sources. Lists of per-song-part stats are aggregated across parts
 * and take precedence. Bare completion or star values are ignored once any part has stats. The
 * task's own PropertyChanged event overwrites the values, except for Song tasks. IsCompleted means
 * the best completion has reached 1. Dispose detaches the event handler from the task, so the
 * owner must call it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Privaren.Models;

public class DailyLessonTaskCompletion : IDisposable
{
    private readonly Task task;
    private readonly bool taskIsMission;
    private readonly Subject<Unit> updatingSubject = new Subject<Unit>();
    private readonly int songPartCount = 1;
    private Dictionary<int, SongPartCompletion> songPartCompletions = new Dictionary<int, SongPartCompletion>();

    public DailyLessonTaskCompletion(Task task, DailyLessonKey stage)
    {
        this.task = task;
        // For a Song task, OnTaskUpdated returns early and the task's own property changes are not
        // mirrored.
        this.taskIsMission = this.task is Song;
        if (!(bool)VariableDeclarations.Engagement.GuidedLessonUnitMode)
        {
            this.songPartCount = stage == DailyLessonKey.Learn ? 2 : this.songPartCount;
        }

        this.task.PropertyChanged += OnTaskUpdated;
    }

    /// <summary>
    /// Each emission carries this instance, so subscribers get the completion itself instead of a
    /// bare signal.
    /// </summary>
    public IObservable<DailyLessonTaskCompletion> Updating { get { return updatingSubject.Select(_ => this); } }

    public bool IsCompleted { get { return BestCompletion >= 1.0f; } }

    public int LatestMinStarCount { get; private set;  }

    public int LatestScore { get; private set; }

    public int BestScore { get; private set; }

    public float LatestCompletion { get; private set; }

    public float BestCompletion { get; private set; }

    public int GetLatestStarCount(int songPartIndex)
    {
        return songPartCompletions.ContainsKey(songPartIndex) ? songPartCompletions[songPartIndex].LatestStarCount : 0;
    }

    public int GetBestStarCount(int songPartIndex)
    {
        return songPartCompletions.ContainsKey(songPartIndex) ? songPartCompletions[songPartIndex].BestStarCount : 0;
    }

    public void Update(List<SkillData> songPartStats, int songPartCount)
    {
        foreach (var statsEntry in songPartStats)
        {
            // A part entry is created on first sight; each keeps its own latest and best values.
            GetSongPartCompletion(statsEntry.SongPartIndex).OnStatsUpdated(statsEntry);
        }

        // Parts at index songPartCount or above are dropped, so a smaller count discards their
        // stored stats.
        songPartCompletions = songPartCompletions
            .Where(v => v.Key < songPartCount)
            .ToDictionary(v => v.Key, v => v.Value);

        LatestScore = songPartCompletions.Sum(v => v.Value.LatestScore);
        BestScore = songPartCompletions.Sum(v => v.Value.BestScore);
        // A minimum is reported only when the number of stored parts equals songPartCount. With a
        // count of 2 and only part 0 at 3 stars, it stays 0.
        LatestMinStarCount = songPartCompletions.Count == songPartCount ? songPartCompletions.Min(v => v.Value.LatestStarCount) : 0;
        // The fraction of parts with at least one star: with a count of 2 and stars {3, 0}, this
        // gives 0.5. A count of 0 drops every part, so no division happens.
        LatestCompletion = songPartCompletions.Count > 0
            ? (float)songPartCompletions.Count(v => v.Value.LatestStarCount > 0) / songPartCount : 0;

        // The best completion never decreases here.
        BestCompletion = Math.Max(BestCompletion, LatestCompletion);

        // Only a task without a parent mission gets the best completion written back.
        if (task.ParentMission == null)
        {
            task.Completion = BestCompletion;
        }

        updatingSubject.OnNext(Unit.Default);
    }

    /// <summary>
    /// A task's new completion (Task.SetCompletion while a stage runs); ignored once song parts have
    /// stats. Best completion never goes down.
    /// </summary>
    public void Update(float completion)
    {
        // Once part stats exist they own the values, and this overload does nothing.
        if (songPartCompletions.Count > 0)
        {
            return;
        }
        LatestCompletion = completion;
        BestCompletion = Math.Max(BestCompletion, LatestCompletion);
        updatingSubject.OnNext(Unit.Default);
    }

    /// <summary>
    /// A task's new star count (Task.SetStars while a stage runs); ignored once song parts have stats.
    /// The count only rises.
    /// </summary>
    public void Update(int stars)
    {
        if (songPartCompletions.Count > 0)
        {
            return;
        }
        LatestMinStarCount = Math.Max(LatestMinStarCount, stars);
        updatingSubject.OnNext(Unit.Default);
    }

    public override string ToString()
    {
        return string.Format("[DailyLessonTaskCompletion: MinStars={0}, LatestCompletion={1}, BestCompletion={2}, IsCompleted={3}]", LatestMinStarCount, LatestCompletion, BestCompletion, IsCompleted);
    }

    public void Dispose()
    {
        if (task != null)
        {
            task.PropertyChanged -= OnTaskUpdated;
        }
    }

    /// <summary>
    /// Unlike the Update overloads, this overwrites the values: stars come straight from the task,
    /// and both completions are set to the task's completion, so the best completion can fall here.
    /// </summary>
    private void OnTaskUpdated()
    {
        if (taskIsMission)
        {
            return;
        }

        LatestMinStarCount = task.Stars;
        BestCompletion = LatestCompletion = task.Completion;
        updatingSubject.OnNext(Unit.Default);
    }

    /// <summary>
    /// Creates the part entry lazily, so callers never see a missing index.
    /// </summary>
    private SongPartCompletion GetSongPartCompletion(int songPartIndex)
    {
        if (!songPartCompletions.ContainsKey(songPartIndex))
        {
            songPartCompletions[songPartIndex] = new SongPartCompletion();
        }
        return songPartCompletions[songPartIndex];
    }

    /// <summary>
    /// The latest values are overwritten on every stats update, while the best values are kept by
    /// max: 3 stars then 1 star gives latest 1 and best 3.
    /// </summary>
    private class SongPartCompletion
    {
        public int LatestStarCount { get; private set; }

        public int BestStarCount { get; private set; }

        public int LatestScore { get; private set; }

        public int BestScore { get; private set; }

        public void OnStatsUpdated(SkillData stats)
        {
            LatestStarCount = stats.StarCount;
            LatestScore = stats.Score;
            BestStarCount = Mathf.Max(BestStarCount, LatestStarCount);
            BestScore = Mathf.Max(BestScore, LatestScore);
        }
    }
}
