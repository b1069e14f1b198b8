using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Privaren.Models;

/// <summary>
/// Provides dynamic path of songs based on the content source of the quest sequence.
///
/// Once a song is played, it will be used and not taken into account again for fetching.
/// This provides a way to modify the chain of songs on the fly without repeating songs.
/// </summary>
public class QuestSequenceManager
{
    /// <summary>
    /// Only MissingGoldStars, TopSongs and CompletedSongs map to a collection strategy. The others
    /// fetch through search.
    /// </summary>
    public enum ContentSource
    {
        MissingGoldStars,   // Order: latest uncompleted songs with missing gold stars.
        TopSongs,           // Order: latest songs played AND uncompleted.
        CompletedSongs,     // Order: latest songs played AND gold-completed.
        WeeklyChallengeSongs,
        PrivarenSongs,
        UserGeneratedSongs,
    }

    /// <summary>
    /// Effects are applied in ascending value order, so Reverse runs before Shuffle when both are
    /// set.
    /// </summary>
    [Flags]
    public enum EffectOnSequence
    {
        None = 0,
        Reverse = 1,
        Shuffle = 2
    }
    private const int MAX_LEVEL = 15;
    /// <summary>
    /// Sent as min_stars for MissingGoldStars whatever maxScoreCategory is given.
    /// </summary>
    private const float DEFAULT_MAX_SCORE_CATEGORY = 3f;

    private readonly List<SongTask> queue;
    private readonly ContentSource contentSource;
    private readonly Range requestedRange;
    private readonly int requestCount;
    private readonly float maxScoreCategory;
    private readonly EffectOnSequence effectScheme;

    /// <summary>
    /// songIds used during the day
    /// </summary>
    public static readonly List<string> UsedSongIds = new List<string>();

    /// <summary>
    /// Api accessor type. If not available we default to searching.
    /// </summary>
    private readonly CollectionAlgorithm? accessorStrategy;

    public struct Range
    {
        public int Min;
        public int Max;

        public Range(int min, int max)
        {
            // Both bounds are clamped to 0..MAX_LEVEL, independently of each other.
            Min = Mathf.Clamp(min, 0, MAX_LEVEL);
            Max = Mathf.Clamp(max, 0, MAX_LEVEL);
        }
    }

    public QuestSequenceManager(ContentSource source, int maxSongs, int minLevelOffset, int maxLevelOffset, float maxScoreCategory = 3f)
    {
        contentSource = source;
        requestCount = maxSongs;
        queue = new List<SongTask>();
        this.maxScoreCategory = maxScoreCategory;

        int userCurrentLevel = (int) SingletonBehaviour<ProfileManager>.Instance.Current.MasterLevel;
        // At level 5 with offsets 2 and 3 the range is 3..8. At level 1 with offset 2 the minimum
        // clamps to 0.
        requestedRange = new Range(userCurrentLevel - minLevelOffset, userCurrentLevel + maxLevelOffset);

        // Other sources leave accessorStrategy null and effectScheme None, so they search and keep
        // the returned order.
        switch (source)
        {
            case ContentSource.CompletedSongs:
            case ContentSource.MissingGoldStars:
                // needs: syllabus, last played, gold stars
                accessorStrategy = CollectionAlgorithm.SongsCompleted;
                effectScheme = EffectOnSequence.Reverse;
                break;

            case ContentSource.TopSongs:
                // needs: syllabus, last played, gold stars
                accessorStrategy = CollectionAlgorithm.TopSongs;
                effectScheme = EffectOnSequence.Shuffle;
                break;
        }
    }

    #region public

    public bool HasContent => queue.Count > 0;

    public int Count => queue.Count;

    public string ContentSourceForAnalytics
    {
        get
        {
            if (accessorStrategy.HasValue)
            {
                switch (contentSource)
                {
                    // MissingGoldStars shares SongsCompleted with CompletedSongs and reports its
                    // own name to keep the two apart.
                    case ContentSource.MissingGoldStars:
                        return $"Collection-{contentSource.ToString()}";
                    default:
                        return $"Collection-{accessorStrategy.Value.ToString()}";
                }
            }
            else
            {
                switch (contentSource)
                {
                    case ContentSource.WeeklyChallengeSongs:
                    case ContentSource.PrivarenSongs:
                    case ContentSource.UserGeneratedSongs:
                        return $"Search-{contentSource.ToString()}";
                    default:
                        return $"{contentSource.ToString()}";
                }

            }
        }
    }

    /// <summary>
    /// Retrieve the songs for the queue.
    /// </summary>
    /// <returns></returns>
    public IObservable<Unit> FetchSongs()
    {
        // Nothing is requested until subscription, and each subscription made while the queue is
        // empty sends its own request.
        return Observable.Create<Unit>(observer => RetrieveSongsInQueue(observer));
    }

    /// <summary>
    /// Please call FetchSongs before calling this, to see how many songs were retrieved.
    /// </summary>
    /// <param name="count">Amount to remove and return from the beginning of queue.</param>
    /// <returns></returns>
    public IList<SongTask> ExtractSongs(int count)
    {
        List<SongTask> songs = queue.Take(count).ToList();

        if (songs.Count > 0)
        {
            UsedSongIds.AddRange(songs.Select(s => s.SongId));
            queue.RemoveRange(0, songs.Count);
        }

        return songs;
    }

  #endregion

    #region private

    private IDisposable RetrieveSongsInQueue(IObserver<Unit> observer)
    {
        // A fetch happens only when the queue is empty. Otherwise this completes at once without
        // OnNext.
        if (queue.Count == 0)
        {
            if (accessorStrategy.HasValue)
            {
                CollectionsApi.GetSmartCollectionItems(accessorStrategy.Value, new CollectionDetails(), 0, requestCount, UpdatePapi(), songs => PerformRequest(observer, songs));
            }
            else
            {
                YmApiDataModelsQueries.Search(string.Empty, 0, requestCount, response => FillQueue(observer, response.Songs), UpdatePapi());
            }
        }
        else
        {
            observer.OnCompleted();
        }

        // Disposing does not cancel a pending request. Its callback still fills the queue.
        return Disposable.FromAction(() => { });
    }

    private void PerformRequest(IObserver<Unit> observer, ICollection<CollectionSongWithDetailsOrTaskWithDetailsDTO> songs)
    {
        // A null collection is an error, while an empty one completes with an empty queue.
        if (songs == null)
        {
            OnErrorOccurred(observer);
        }
        else
        {
            FillQueue(observer, songs.Select(s => s.SongDetails).ToList());
        }
    }

    private void FillQueue(IObserver<Unit> observer, List<Song> songs)
    {
        if (songs == null)
        {
            OnErrorOccurred(observer);
        }
        else
        {
            if (songs.Count > 0)
            {
                // For some reason the skilltest and onboarding songs are getting into results and ruining the game, one is a tutorial song the other is a song for weird reason.
                // Also those song types are not meant to be played during flow.
                // This is here to prevent onboarding and skilltest songs being played as a reward. Because SyllabusManager doesn't provide a way to query multiple
                // types with Type enum.
                songs.RemoveAll(s => s.Type == Song.SongType.PrivarenSkilltestSong || s.Type == Song.SongType.PrivarenOnboardingSong);
                // Songs that are action tasks of the master syllabus are excluded. Every such task
                // is cast to ActionTask. The query is deferred and runs again for each song
                // RemoveAll checks.
                var masterSyllabusSongIds = SyllabusManager.Instance.Syllabus.Tasks.Values.Where(t => t.Type == "action").Select(t => ((ActionTask)t).SongId);
                songs.RemoveAll(s => masterSyllabusSongIds.Contains(s.SongId));
                songs.RemoveAll(s => UsedSongIds.Contains(s.SongId));

                // Fill the queue.
                foreach (Song song in songs)
                {
                    queue.Add(CreateAnonymousSyllabusTask(song));
                }

                // take the effect on sequence:
                ApplyEffectOnSequence();
            }

            // Signals even when filtering left no songs, so callers should check HasContent.
            observer.OnNext(Unit.Default);
            observer.OnCompleted();
        }
    }

    /// <summary>
    /// Collection sources get algorithm_params. Search sources get skip and count through default.
    /// Every request carries the level range and average_rating.
    /// </summary>
    private Dictionary<string, object> UpdatePapi()
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();

        switch (contentSource)
        {
            case ContentSource.TopSongs:
            case ContentSource.CompletedSongs:
                parameters.Add("algorithm_params", new Dictionary<string, object>()
                {
                    {"sort", "last_played"}
                });
                break;

            case ContentSource.MissingGoldStars:
                parameters.Add("algorithm_params", new Dictionary<string, object>()
                {
                    {"sort", "missing_stars"},
                    {"can_be_improved", true},
                    {"min_stars", (int) DEFAULT_MAX_SCORE_CATEGORY}
                });
                break;
            case ContentSource.WeeklyChallengeSongs:
                parameters.Add("challenge", true);
                parameters.Add("types", new List<int> { 3 });
                // Jumps to default so the weekly challenge search also gets skip and count.
                goto default;

            case ContentSource.UserGeneratedSongs:
                parameters.Add("audio", true);
                parameters.Add("video", true);
                parameters.Add("types", new List<int>() { 2 });
                goto default;

            default:
                if (!accessorStrategy.HasValue)
                {
                    parameters.Add("skip", 0);
                    parameters.Add("count", requestCount);

                    if (SongDataManager.IsLicensedSongFeatureAvailable())
                    {
                        parameters.Add("licensed", false);
                    }
                }
                break;
        }

        // levels are accessible via song details
        parameters.Add("min_level", requestedRange.Min);
        parameters.Add("max_level", requestedRange.Max);
        // average_rating takes the constructor's maxScoreCategory, 3 unless given.
        parameters.Add("average_rating", maxScoreCategory);

        return parameters;
    }

    private void ApplyEffectOnSequence()
    {
        foreach (EffectOnSequence effect in Enum.GetValues(typeof(EffectOnSequence)))
        {
            // None is 0, so the mask always skips it.
            if ((effect & effectScheme) == 0) continue;

            switch (effect)
            {
                case EffectOnSequence.Shuffle:
                    IListExtensions.Shuffle(queue);
                    break;
                case EffectOnSequence.Reverse:
                    queue.Reverse();
                    break;
            }
        }
    }

    private void OnErrorOccurred(IObserver<Unit> observer)
    {
        // The observer receives OnError and no OnCompleted.
        observer.OnError(new Exception($"[DailyLessonContentStash] Failed to retrieve content of type '{contentSource}'"));
    }

    /// <summary>
    /// Builds a standalone play_song task with no parent. Both id and song are the SongId, and it
    /// is unlocked (playable) before returning.
    /// </summary>
    private static SongTask CreateAnonymousSyllabusTask(Song song)
    {
        string type = "play_song";

        Dictionary<string, object> taskAttributes = new Dictionary<string, object>();
        taskAttributes.Add("id", song.SongId);
        taskAttributes.Add("title", song.Title);
        taskAttributes.Add("text", string.Empty);

        taskAttributes.Add("song", song.SongId);
        taskAttributes.Add("level", song.Level);

        SongTask task = new SongTask(null, type, taskAttributes, song);
        task.SetUnlocked();
        return task;
    }

    #endregion
}
