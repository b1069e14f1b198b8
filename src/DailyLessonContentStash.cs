using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

/// <summary>
/// Definition of a possible criterion.
/// </summary>
public class Criterion
{
    /// <summary>
    /// Catalogue of available criteria.
    /// </summary>
    public enum Criteria
    {
        NoUserRatingOrGreaterOrEqualThan = 0,
    }

    /// <summary>
    /// Key of this criterion.
    /// </summary>
    public Criteria Key { get; private set; }
    /// <summary>
    /// Object to use as operand for comparison.
    /// </summary>
    public object Operand { get; private set; }

    /// <summary>
    /// Creates a criterion.
    /// </summary>
    /// <param name="key">Criterion to be applied.</param>
    /// <param name="operand">Class to be applied as a parameter of the criterion.</param>
    public Criterion(Criteria key, object operand)
    {
        // For NoUserRatingOrGreaterOrEqualThan the operand must be a boxed float, since
        // FilterContents unboxes it as float.
        Key = key;
        Operand = operand;
    }
}

/// <summary>
/// Caches a group of songs.
/// </summary>
public class DailyLessonContentStash
{
    /// <summary>
    /// Cutoff value for the list.
    /// </summary>
    private const int MaxV = 100;
    /// <summary>
    /// Minimum of songs to bring in.
    /// </summary>
    private const int MinV = 5;
    /// <summary>
    /// Desired rating for the contents.
    /// </summary>
    private const float AvgR = 3.0f;

    /// <summary>
    /// Already used tracks.
    /// </summary>
    private static List<string> SpentOnes = new List<string>();

    /// <summary>
    /// Catalogue of available rules to know how to sort content once it reaches the client.
    /// </summary>
    [Flags]
    public enum Shuffling
    {
        /// <summary>
        /// Flags may be combined. ApplyShuffling walks them in value order, so Shuffle runs before
        /// Reverse.
        /// </summary>
        None = 0x0,
        Shuffle = 0x1,
        Reverse = 0x2,
    }

    /// <summary>
    /// Inclusive level range. Both ends are clamped to 0..15, and Min is not forced to be at most
    /// Max.
    /// </summary>
    public struct LengthV
    {
        public int Min;
        public int Max;

        public LengthV(int min, int max)
        {
            Min = Mathf.Clamp(min, 0, 15);
            Max = Mathf.Clamp(max, 0, 15);
        }
    }
    /// <summary>
    /// Maximum amount of songs to request.
    /// </summary>
    private readonly int maxSongs;
    /// <summary>
    /// Realized contents.
    /// </summary>
    private readonly List<SongMetaData> songs;
    /// <summary>
    /// Behavior to apply to the contents once they reach the client.
    /// </summary>
    private readonly Shuffling shuffling;

    /// <summary>
    /// The range runs from the profile's master level minus minimum to that level plus maximum.
    /// Level 7 with the defaults gives 5..7, and level 1 gives 0..1 after clamping.
    /// </summary>
    public DailyLessonContentStash(StashKey key, int size = MaxV, int minimum = 2, int maximum = 0, float average = AvgR)
    {
        maxSongs = size;
        songs = new List<SongMetaData>();
        Key = key;
        Parameters = new Dictionary<string, object>();

        // Search-based keys leave Algorithm null, which sends LoadContents to the search service.
        // Any other unlisted key also leaves shuffling at None.
        switch (key)
        {
            case StashKey.TopSongs:
                Algorithm = SongAlgorithm.TopSongs;
                Parameters.Add("algorithm_params", new Dictionary<string, object>()
                {
                    { "sort", "last_played" }
                });
                shuffling = Shuffling.Reverse;
                break;
            case StashKey.CompletedSongs:
                Algorithm = SongAlgorithm.SongsCompleted;
                Parameters.Add("algorithm_params", new Dictionary<string, object>()
                {
                    { "sort", "last_played" }
                });
                shuffling = Shuffling.Reverse;
                break;
            case StashKey.MissingGoldStars:
                {
                    Algorithm = SongAlgorithm.SongsCompleted;
                    Parameters.Add("algorithm_params", new Dictionary<string, object>()
                    {
                        { "sort", "missing_stars" },
                        { "can_be_improved", true },
                        { "min_stars", 3 }
                    });
                    shuffling = Shuffling.Shuffle;
                    break;
                }
            case StashKey.WeeklyChallengeSongs:
            case StashKey.PrivarenSongs:
            case StashKey.UserGeneratedSongs:
                shuffling = Shuffling.Shuffle;
                break;
        }

        int lvl = (int)SingletonBehaviour<ProfileManager>.Instance.Current.MasterLevel;
        LevelRangeForContent = new LengthV(lvl - minimum, lvl + maximum);

        // These are stored as boxed int, int and float, and CreateSearchParameters unboxes them
        // with exactly these types.
        Parameters.Add("min_level", LevelRangeForContent.Min);
        Parameters.Add("max_level", LevelRangeForContent.Max);
        Parameters.Add("average_rating", average);
    }

    /// <summary>
    /// Already used tracks in other daily lesson stashes.
    /// </summary>
    public static List<string> UsedSongIds => SpentOnes;
    /// <summary>
    /// Key of this stash.
    /// </summary>
    public StashKey Key { get; private set; }
    /// <summary>
    /// Algorithm to use to match data.
    /// </summary>
    public SongAlgorithm? Algorithm { get; private set; }
    /// <summary>
    /// Parameters for API calls.
    /// </summary>
    public Dictionary<string, object> Parameters { get; private set; }

    /// <summary>
    /// Level for each of the content settings.
    /// </summary>
    public LengthV LevelRangeForContent { get; private set; }
    /// <summary>
    /// Amount of songs currently stored in the stash.
    /// </summary>
    public int Count => songs.Count;
    /// <summary>
    /// Contingency stash for emergencies.
    /// </summary>
    public DailyLessonContentStash Fallback { get; set; }
    /// <summary>
    /// Allows tracking where a song comes from into analytics consistently.
    /// </summary>
    public string ContentSourceForAnalytics
    {
        get
        {
            // CompletedSongs and MissingGoldStars share the SongsCompleted algorithm, so both
            // report "Collection-SongsCompleted". TopSongs reports its key instead.
            if (Algorithm.HasValue)
            {
                switch (Key)
                {
                    case StashKey.TopSongs:
                        return string.Format("Collection-{0}", Key);
                    default:
                        return string.Format("Collection-{0}", Algorithm.Value);
                }
            }

            switch (Key)
            {
                case StashKey.WeeklyChallengeSongs:
                case StashKey.PrivarenSongs:
                case StashKey.UserGeneratedSongs:
                    return string.Format("Search-{0}", Key);
                default:
                    return Key.ToString();
            }
        }
    }
    /// <summary>
    /// Loads songs for the stash.
    /// </summary>
    /// <returns>An observable.</returns>
    public IObservable<Unit> ContentsAreLoaded()
    {
        // Each subscription starts a load. Disposing cancels nothing, so callbacks already
        // requested still reach the stream.
        return Observable.Create<Unit>(stream =>
        {
            LoadContents(stream);
            return Disposable.FromAction(() => { });
        });
    }

    /// <summary>
    /// Fetches as many results as possible that match each criterion in a list.
    /// </summary>
    /// <param name="desired">Maximum amount to draw.</param>
    /// <param name="rules">Criteria to match results with.</param>
    public List<SongMetaData> DrawMatches(int desired, params Criterion[] rules)
    {
        // Null means the stash is empty or no song met the rules. An empty list means every match
        // was already spent.
        if (songs.Count == 0)
        {
            return null;
        }

        List<SongMetaData> matches = FilterContents(rules);

        if (matches.Count == 0)
        {
            return null;
        }

        // A desired count of zero or less still draws one song.
        desired = Mathf.Clamp(desired, 1, matches.Count);
        // Spent songs are skipped before Take, so fewer songs than desired can come back.
        var drawn = matches.Where(song => !SpentOnes.Contains(song.SongId)).Take(desired).ToList();
        if (drawn.Count > 0)
        {
            // SpentOnes is static, so a song drawn from one stash is excluded from every other
            // stash too.
            SpentOnes.AddRange(drawn.Select(song => song.SongId));
            // Drawn songs leave this stash. Matches skipped as already spent stay in it.
            songs.RemoveAll(new Predicate<SongMetaData>(drawn.Contains));
        }

        return drawn;
    }

    /// <summary>
    /// Lazy load all contents in the stash.
    /// </summary>
    /// <param name="stream">Observable.</param>
    private void LoadContents(IObserver<Unit> stream)
    {
        if (songs.Count == 0)
        {
            if (Algorithm.HasValue)
            {
                // Requests results from offset 0, up to maxSongs of them.
                SongEvaluationSystemClient.GetSongsToPlay(Algorithm.Value, new EmptyAlgorithmParameter(), 0, maxSongs, Parameters, playable =>
                {
                    OnSongsToPlayReceived(stream, playable);
                });
            }
            else
            {
                Dictionary<string, object> searchParameters = CreateSearchParameters();

                switch (Key)
                {
                    case StashKey.PrivarenSongs:
                        break;
                    case StashKey.WeeklyChallengeSongs:
                        searchParameters.Add("challenge", true);
                        break;
                    case StashKey.UserGeneratedSongs:
                        searchParameters.Add("audio", true);
                        searchParameters.Add("video", true);
                        searchParameters.Add("types", 2.ToString());
                        break;
                    default:
                        stream.OnError(new Exception($"[DailyLessonContentStash] No route specified for loading the stash '{Key}'"));
                        break;
                }

                SongMetaDataSource.Search(string.Empty, 0, maxSongs, result =>
                {
                    FillStash(stream, result.Songs);
                }, searchParameters);
            }
        }
        else
        {
            // A stash that already holds songs completes at once without emitting OnNext.
            stream.OnCompleted();
        }
    }

    /// <summary>
    /// Generates customized parameters for each key.
    /// </summary>
    /// <returns>API parameters.</returns>
    private Dictionary<string, object> CreateSearchParameters()
    {
        var parameters = new Dictionary<string, object>();

        // A level bound is sent only when it narrows the full 0..15 range.
        if ((int) Parameters["min_level"] > 0)
        {
            parameters.Add("min_level", (int) Parameters["min_level"]);
        }
        if ((int) Parameters["max_level"] < 15)
        {
            parameters.Add("max_level", (int) Parameters["max_level"]);
        }
        if ((float?) Parameters["average_rating"] != null)
        {
            parameters.Add("average_rating", (float?) Parameters["average_rating"]);
        }
        // Licensed is sent as false only when the licensed-song feature is unavailable; otherwise
        // it is sent with a null value.
        if (!SongDataManager.IsLicensedSongFeatureAvailable())
        {
            parameters.Add("licensed", false);
        }
        else
        {
            parameters.Add("licensed", null);
        }

        return parameters;
    }
    /// <summary>
    /// Provides a response to the API bridge results.
    /// </summary>
    /// <param name="stream">Observable stream.</param>
    /// <param name="results">Raw results.</param>
    private void OnSongsToPlayReceived(IObserver<Unit> stream, ICollection<PlayableSong> results)
    {
        // Null is treated as a failed request, while an empty collection only triggers the
        // fallback.
        if (results == null || results.Count == 0)
        {
            if (results == null)
            {
                FailLoading(stream);
            }

            if (Fallback != null)
            {
                Debug.LogFormat("[DailyLessonContentStash] Didn't get content for stash '{0}'. Falling back to '{1}'.", Key, Fallback.Key);
                // The fallback loads into its own list using this same stream, so this stash stays
                // empty and draws must go to Fallback. A fallback that already holds songs
                // completes at once.
                Fallback.LoadContents(stream);
            }
            else
            {
                Debug.LogWarningFormat("[DailyLessonContentStash] Didn't get content for stash '{0}'. Fallback unavailable. Deeming as completed with no results", Key);
                stream.OnCompleted();
            }
            return;
        }

        FillStash(stream, results.Select(song => song.SongDetails).ToList());
    }
    /// <summary>
    /// Fills the content stash.
    /// </summary>
    /// <param name="stream">Observable stream involved.</param>
    /// <param name="results">Songs to add to the stash.</param>
    private void FillStash(IObserver<Unit> stream, List<SongMetaData> results)
    {
        // Search results arrive here directly, so a null list is the search failure path.
        if(results == null)
        {
            FailLoading(stream);
            return;
        }

        // Remove skill test and onboarding songs, and songs tied to syllabus action tasks.
        if (results.Count > 0)
        {
            results.RemoveAll(IsUnwantedSong);

            {
                // The query is deferred, so the syllabus tasks are enumerated again for each
                // result that RemoveAll checks.
                var taskSongIds = SingletonBehaviour<SyllabusManager>.Instance.Syllabus.Tasks.Values
                                                                 .Where(IsActionTask)
                                                                 .Select(GetTaskSongId);
                results.RemoveAll(song => taskSongIds.Contains(song.SongId));
            }

            songs.AddRange(results);
            // Shuffling is applied to the whole list after appending.
            ApplyShuffling();
        }

        // OnNext fires even when every result was filtered out.
        stream.OnNext(Unit.Default);
        stream.OnCompleted();
    }

    /// <summary>
    /// If no contents are provided back, this will trigger a sequence of events
    /// to eventually at least provide empty content.
    /// </summary>
    /// <param name="stream">Observable stream involved.</param>
    private void FailLoading(IObserver<Unit> stream)
    {
        stream.OnError(new Exception($"[DailyLessonContentStash] Failed to retrieve contents for the stash '{Key}'"));
    }

    /// <summary>
    /// From criteria, produce a filtered list of results.
    /// </summary>
    /// <param name="rules">Criterion to attempt to match for each result.</param>
    /// <returns>Matching results.</returns>
    private List<SongMetaData> FilterContents(params Criterion[] rules)
    {
        var matches = new List<SongMetaData>(songs.Count);
        // Works on a copy so filtering never removes anything from songs.
        songs.ForEach(matches.Add);

        foreach (var rule in rules)
        {
            // A rule is applied only while at least MinV (5) candidates remain. With 3 songs in
            // the stash no rule runs and all 3 are returned.
            if (matches.Count < MinV)
            {
                if (matches.Count == 0)
                {
                    Debug.LogWarningFormat("[DailyLessonContentStash] Stash '{0}' yielded 0 matches after applying filters: [{1}]", Key, string.Join(", ", rules.Select(criterion => criterion.Key.ToString()).ToArray()));
                }
                break;
            }

            switch (rule.Key)
            {
                case Criterion.Criteria.NoUserRatingOrGreaterOrEqualThan:
                    matches = matches.Where(song =>
                    {
                        var rating = SongMetaDataManager.GetLocalSongRating(song);
                        // A local rating of 0 counts as unrated and is always kept. With operand
                        // 3.0, ratings 0, 3 and 4.5 pass and 2 is dropped.
                        return rating == 0 || rating >= (float) rule.Operand;
                    }).ToList();
                    break;
            }
        }

        return matches;
    }

    /// <summary>
    /// Reorders result based on the rule chosen for this stash.
    /// </summary>
    /// <seealso cref="shuffling"/>
    private void ApplyShuffling()
    {
        // The enum array implements IEnumerable<Shuffling>, so the cast succeeds. None is skipped
        // because its mask is zero.
        var behaviors = typeof(Shuffling).GetEnumValues() as IEnumerable<Shuffling>;
        foreach (var behavior in behaviors)
        {
            if ((behavior & shuffling) != 0)
            {
                switch (behavior)
                {
                    case Shuffling.Shuffle:
                        IListExtensions.Shuffle(songs);
                        break;
                    case Shuffling.Reverse:
                        songs.Reverse();
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Filter the results for songs that we are not interested in.
    /// </summary>
    /// <param name="song">Result to evaluate.</param>
    /// <returns>True if the result should be removed.</returns>
    private static bool IsUnwantedSong(SongMetaData song)
    {
        return song.Type == SongMetaData.SongType.PrivarenSkilltestSong ||
               song.Type == SongMetaData.SongType.PrivarenOnboardingSong;
    }

    /// <summary>
    /// Filter action tasks in the syllabus.
    /// </summary>
    /// <param name="task">Task.</param>
    /// <returns>True if the task is an action task.</returns>
    private static bool IsActionTask(SyllabusTask task)
    {
        return task.Type == "action";
    }

    /// <summary>
    /// Extracts the song from the task.
    /// </summary>
    /// <param name="task">Task.</param>
    /// <returns>Song tied to the task.</returns>
    private static string GetTaskSongId(SyllabusTask task)
    {
        // Every task of type "action" must be an ActionTask, or this cast throws.
        return ((ActionTask)task).SongId;
    }
}
