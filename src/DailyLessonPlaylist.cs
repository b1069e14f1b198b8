/*
 * Builds a queue of song tasks for one daily lesson stage. When the stash load completes, up to
 * the configured length of filtered songs are taken, and each is wrapped as a prepared SongTask.
 * Callers drain the queue from the front with TakeTasks.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public class DailyLessonPlaylist
{
    public const int DefaultLength = 15;

    private readonly int length;
    private readonly SongStash stash;
    private readonly List<Task> tasks;
    private readonly SongFilter[] filters;

    public DailyLessonPlaylist(DailyLessonStageKey stageKey, SongStash stash, params SongFilter[] filters)
        : this(stageKey, stash, DefaultLength, filters)
    {
    }

    public DailyLessonPlaylist(DailyLessonStageKey stageKey, SongStash stash, int length, params SongFilter[] filters)
    {
        this.stash = stash;
        this.length = length;
        tasks = new List<Task>();
        this.filters = filters;
        StageKey = stageKey;
    }

    public DailyLessonStageKey StageKey { get; private set; }

    public bool HasContent
    {
        get { return tasks.Count > 0; }
    }

    public int Count
    {
        get { return tasks.Count; }
    }

    public string ContentSourceForAnalytics
    {
        get { return stash.ContentSourceForAnalytics; }
    }

    /// <summary>
    /// Tasks are filled only when the stash observable completes, so the returned sequence must be
    /// subscribed and finish before TakeTasks yields anything.
    /// </summary>
    public UniRx.IObservable<Unit> Load()
    {
        return stash.Load().DoOnCompleted(OnStashLoaded);
    }

    /// <summary>
    /// Removes from the front. With 15 queued, TakeTasks(4) returns the first 4 and leaves 11, and
    /// a later TakeTasks(20) returns those 11 and empties the queue.
    /// </summary>
    public IList<Task> TakeTasks(int count)
    {
        List<Task> taken = tasks.Take(count).ToList();
        tasks.RemoveRange(0, taken.Count);
        return taken;
    }

    private void FillTasks(List<StashSong> songs)
    {
        // Refills only an empty queue, so a repeated load never appends to tasks still waiting.
        if (tasks.Count > 0)
        {
            return;
        }
        if (songs == null || songs.Count == 0)
        {
            Debug.LogWarningFormat("[DailyLessonPlayList] Stash returned 0 songs for playlist '{0}'", StageKey);
            return;
        }
        foreach (StashSong song in songs)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("id", song.SongId);
            data.Add("title", song.Title);
            data.Add("text", string.Empty);
            data.Add("song", song.SongId);
            data.Add("level", song.Level);
            SongTask task = new SongTask(null, "play_song", data, song);
            task.Prepare();
            tasks.Add(task);
        }
    }

    private void OnStashLoaded()
    {
        FillTasks(stash.TakeSongs(length, filters));
    }
}
