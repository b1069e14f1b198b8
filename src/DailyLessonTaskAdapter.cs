/*
 * Builds the daily-lesson warm-up, revision and bonus tasks from three remote song playlists, and
 * picks a new-content lesson from the mission tree. RequestSongPlaylist sends one request per
 * playlist. Each callback drops skill-test and onboarding songs and the current syllabus's action
 * songs, then appends the rest to that playlist's list and bumps a counter. When every playlist
 * has answered, CheckReady filters each list, turns up to ten songs per type into tasks and raises
 * the static ReadyEvent. GetTask then hands out those tasks one at a time, while NewContent is
 * resolved live from the syllabus on each call.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

/// <summary>
/// Adapts the specific Task objects from a Mission Sillabus tree to the DailyLesson Tasks.
/// </summary>
public class DailyLessonTaskAdapter
{
    private const int WarmUpTaskNumber = 4;
    private const int RevisionTaskNumber = 5;
    /// <summary>
    /// Caps how many songs GenerateTaskList turns into tasks, and it is used for every task type,
    /// not only Bonus.
    /// </summary>
    private const int BonusTaskNumber = 10;
    /// <summary>
    /// Page size for each playlist request, which always starts at offset 0, so at most this many
    /// songs are asked for per playlist.
    /// </summary>
    private const int SongsRequestLimit = 100;

    // Lessons corresponding song lists
    private Dictionary<SongSourcePlaylist, List<Songs.Song>> _songLists;
    /// <summary>
    /// Per-type task queues; until PopulateTasksDictionary runs this dictionary is empty, which
    /// HasTask and GetTaskInternal both tolerate.
    /// </summary>
    private Dictionary<DailyLessonTaskType, List<Task>> _dailyLessonTasks;
    /// <summary>
    /// Counts playlist callbacks, including null or empty ones, so a playlist that returns nothing
    /// still lets the adapter become ready.
    /// </summary>
    private int _epicListsUpdated = 0;

    /// <summary>
    /// These three lists are the same instances stored in _songLists, so callbacks fill them
    /// through the dictionary values and PopulateTasksDictionary reads them directly.
    /// </summary>
    private List<Songs.Song> _songsCompleted = new List<Songs.Song>();
    private List<Songs.Song> _songsUncompleted = new List<Songs.Song>();
    private List<Songs.Song> _topSongsAvailable = new List<Songs.Song>();
    /// <summary>
    /// Song ids already made into tasks, shared across task types so a song picked for a type built
    /// earlier in the enum loop is skipped for later ones.
    /// </summary>
    private List<string> _songsDisplayed = new List<string>();

    /// <summary>
    /// Static, so every subscriber hears readiness from any adapter instance.
    /// </summary>
    public static event Action ReadyEvent;

    // Exposed variables
    public string ChosenPath { get; set; }
    public bool IsReady
    {
        get
        {
            // True once callbacks for all three playlists have arrived.
            return _epicListsUpdated >= _songLists.Count;
        }
    }

    public DailyLessonTaskAdapter()
    {
        _songLists = new Dictionary<SongSourcePlaylist, List<Songs.Song>>()
        {
            {SongSourcePlaylist.SongsCompleted, _songsCompleted},
            {SongSourcePlaylist.SongsUncompleted, _songsUncompleted},
            {SongSourcePlaylist.TopSongs, _topSongsAvailable},
        };
        _dailyLessonTasks = new Dictionary<DailyLessonTaskType, List<Task>>();
    }

    /// <summary>
    /// Set on the first call and never reset, so later calls send no requests and readiness cannot
    /// be counted past three callbacks from here.
    /// </summary>
    bool _requestedPlaylist = false;
    public void RequestSongPlaylist()
    {
        if (_requestedPlaylist) return;

        _requestedPlaylist = true;

        foreach (var kvPair in _songLists)
        {
            var playlist = kvPair.Key;
            var list = kvPair.Value;
            RequestSongListFromPlaylist(playlist, list);
        }
    }

    void CheckReady()
    {
        // Called after every callback; only the one that completes the set gets past this check
        // and builds the tasks.
        if (!IsReady) return;

        // Build dictionaries
        PopulateTasksDictionary();

        // The null check covers the case where nothing has subscribed yet.
        if (ReadyEvent != null)
            ReadyEvent();
    }

    void RequestSongListFromPlaylist(SongSourcePlaylist playlist, List<Songs.Song> songList)
    {
        SongRequestParams localParams = new SongRequestParams();

        Dictionary<string, object> queryParams = null;

        // Only TopSongs gets a level window. Master level 5 sends min_level 4 and max_level 5, and
        // level 0 sends min 0 and max 0. At level 15 or above only min_level is sent, so level 20
        // asks for 19 and up.
        if (playlist == SongSourcePlaylist.TopSongs)
        {
            var masterLevel = (int)SingletonBehaviour<ProfileManager>.Instance.Current.MasterLevel;

            queryParams = new Dictionary<string, object>();
            queryParams.Add("min_level", masterLevel > 0 ? masterLevel - 1 : 0);

            if (masterLevel < 15)
            {
                queryParams.Add("max_level", masterLevel);
            }
        }
        // The lambda captures songList, so each response is appended to the list belonging to the
        // playlist that produced it.
        PlaylistsRequest.RequestPlaylist(playlist, localParams, 0, SongsRequestLimit, queryParams, songs => OnPlaylistLoad(songs, songList));
    }

    void OnPlaylistLoad(List<SongEntry> entries, List<Songs.Song> songList)
    {
        // A null or empty response skips the filtering but still counts toward readiness below.
        if (entries != null && entries.Count > 0)
        {
            // Check if list contains any epic exercise and removes them if needed
            entries.RemoveAll(e => e.SongDetails.Type == Songs.Song.SongType.PrivarenSkilltestSong || e.SongDetails.Type == Songs.Song.SongType.PrivarenOnboardingSong);

            // Get the solo songs of the current mission
            var missionSoloSongs = SingletonBehaviour<SyllabusManager>.Instance.Syllabus.Tasks.Values.Where(x => x.Type == "action").Select(x => ((PrivarenTask)x).SongId);

            // Check if list contains any of the solo songs of the current mission and remove the ones that contain
            entries.RemoveAll(song => missionSoloSongs.Contains(song.SongDetails.SongId));

            // Add to our list
            songList.AddRange(entries.Select(e => e.SongDetails));
        }

        // Counted whether or not songs arrived, so readiness depends on responses and not on
        // content.
        _epicListsUpdated++;
        CheckReady();
    }

    void PopulateTasksDictionary()
    {
        // Types other than WarmUp, Revision and Bonus get an empty list, so HasTask reports false
        // for them unless they are handled separately, as NewContent is.
        foreach (DailyLessonTaskType taskType in Enum.GetValues(typeof(DailyLessonTaskType)))
        {
            switch (taskType)
            {
                case DailyLessonTaskType.WarmUp:
                    _dailyLessonTasks[taskType] = GenerateTaskList(ApplyFilters(_songsCompleted, taskType));
                    break;
                case DailyLessonTaskType.Revision:
                    _dailyLessonTasks[taskType] = GenerateTaskList(ApplyFilters(_songsUncompleted, taskType));
                    break;
                case DailyLessonTaskType.Bonus:
                    _dailyLessonTasks[taskType] = GenerateTaskList(ApplyFilters(_topSongsAvailable, taskType));
                    break;

                default:
                    _dailyLessonTasks[taskType] = new List<Task>();
                    break;
            }
        }
    }

    List<Task> GenerateTaskList(List<Songs.Song> songList)
    {
        var taskList = new List<Task>();

        // Picks the first ten not-yet-used songs in filtered order, then shuffles only those. With
        // 27 unused songs, songs 1–10 are chosen and only their order is randomised.
        var designiatedSongs = songList.Where(x => !_songsDisplayed.Contains(x.SongId)).Take(BonusTaskNumber).ToList();

        ArrayHelpers.Shuffle(designiatedSongs);

        foreach (var song in designiatedSongs)
        {
            var action = "play_song";

            // The task is created with no parent mission, and its parameters carry the song id and
            // title.
            var yTask = new PrivarenTask((MissionNode)null, action, new Dictionary<string, object>()
            {
                {"id", song.SongId},
                {"title", song.Title},
                {"text", string.Empty},
                {"song", song.SongId}
            }, song);

            yTask.Init();

            taskList.Add(yTask);

            // Recording the id here keeps the same song out of the task lists built after this
            // one.
            _songsDisplayed.Add(song.SongId);
        }
        return taskList;
    }

    public bool HasTask(DailyLessonTaskType taskType)
    {
        // NewContent is recomputed on each call and also rewrites LastMissionClicked through
        // GetActiveLesson.
        if (taskType == DailyLessonTaskType.NewContent)
        {
            return GetActiveLesson() != null;
        }

        // ContainsKey guards against calls made before the adapter is ready.
        return _dailyLessonTasks.ContainsKey(taskType) && _dailyLessonTasks[taskType].Count > 0;
    }

    /// <summary>
    /// Tasks from the queues are removed when returned, but the NewContent lesson is not, so
    /// repeated calls can return it again.
    /// </summary>
    public Task GetTask(DailyLessonTaskType taskType)
    {
        switch (taskType)
        {
            case DailyLessonTaskType.NewContent:
                return GetActiveLesson();

            default:
                return GetTaskInternal(taskType);
        }
    }

    Task GetTaskInternal(DailyLessonTaskType taskType)
    {
        List<Task> taskList;
        _dailyLessonTasks.TryGetValue(taskType, out taskList);

        if (taskList != null && taskList.Count > 0)
        {
            // Takes from the front. Remove deletes the first matching reference, which is this
            // same element.
            var requestedTask = taskList.First();
            taskList.Remove(requestedTask);
            return requestedTask;
        }

        // Null means either not ready yet or the queue for this type is used up.
        return null;
    }

    /// <summary>
    /// Filters run in sequence, each on the previous result, and each can fall back to its own
    /// input.
    /// </summary>
    static List<Songs.Song> ApplyFilters(List<Songs.Song> taskList, DailyLessonTaskType taskType)
    {
        var filtersToApply = GetFiltersByTaskType(taskType);

        foreach (var filter in filtersToApply)
        {
            taskList = ApplyFilterOnTaskList(taskList, filter);
        }
        return taskList;
    }

    static List<Songs.Song> ApplyFilterOnTaskList(List<Songs.Song> taskList, DailyLessonTaskFilter taskFilter)
    {
        switch (taskFilter)
        {
            case DailyLessonTaskFilter.UserLevel:
                return FilterSongsByLevelRange(taskList);

            case DailyLessonTaskFilter.UserRating:
                return FilterSongsByUserRating(taskList);

            case DailyLessonTaskFilter.AverageRating:
                return FilterSongsByAverageRating(taskList);

            default:
                Debug.LogWarning($"Trying to use a {nameof(DailyLessonTaskFilter)} that is not implemented: " + taskFilter);
                return taskList;
        }
    }

    static List<Songs.Song> FilterOrReturn(List<Songs.Song> taskList, List<Songs.Song> filteredTasks)
    {
        // A filter only counts if at least five songs survive it. If 3 of 12 pass, all 12 are
        // returned unchanged, and as the same instance.
        return filteredTasks.Count >= 5 ? filteredTasks : taskList;
    }

    static List<Songs.Song> FilterSongsByLevelRange(List<Songs.Song> taskList)
    {
        var filteredTasks = taskList.Where(songs =>
        {
            // Looks up a syllabus task with this song's id. If one is found, the user's level in
            // that mission's category is used, otherwise the master level.
            var missionTask = SingletonBehaviour<SyllabusManager>.Instance.Syllabus.Tasks.Values.FirstOrDefault(task => task is PrivarenTask && ((PrivarenTask)task).SongId == songs.SongId);

            var currentMasterLevel = 0;
            if (missionTask != null)
            {
                currentMasterLevel = (int)SingletonBehaviour<ProfileManager>.Instance.Current.GetLevelForCategory(missionTask.ParentMission.Category);
            }
            else
            {
                currentMasterLevel = (int)SingletonBehaviour<ProfileManager>.Instance.Current.MasterLevel;
            }

            // The allowed window is level−1 to level+1, floored at 0. Level 3 keeps songs of level
            // 2–4, and level 0 keeps 0–1.
            var masterMin = currentMasterLevel > 0 ? currentMasterLevel - 1 : 0;

            return (songs.Level >= masterMin && songs.Level <= currentMasterLevel + 1);

        }).ToList();

        return FilterOrReturn(taskList, filteredTasks);
    }

    static List<Songs.Song> FilterSongsByUserRating(List<Songs.Song> taskList)
    {
        // Keeps songs the user has not rated (0) or rated above 4, and drops ratings 1–4.
        List<Songs.Song> filteredTasks = taskList.Where(songs => SongRatingHelper.GetUserRating(songs) == 0 || SongRatingHelper.GetUserRating(songs) > 4).ToList();

        return FilterOrReturn(taskList, filteredTasks);
    }

    static List<Songs.Song> FilterSongsByAverageRating(List<Songs.Song> taskList)
    {
        List<Songs.Song> filteredTasks = FilterSongsWithRating(taskList, 4);
        // The reference comparison detects FilterOrReturn's fallback, because a successful filter
        // always yields a new list. For example, if 3 of 20 songs average 4+ but 8 average 3+, the
        // second pass returns those 8. If that also falls back, the input is returned.
        if (filteredTasks == taskList)
        {
            filteredTasks = FilterSongsWithRating(filteredTasks, 3);
        }
        return filteredTasks;
    }

    static List<Songs.Song> FilterSongsWithRating(List<Songs.Song> taskList, int ratingToFilter)
    {
        var filteredTasks = taskList.Where(songs => songs.SongMeta.AverageRating.Value >= ratingToFilter).ToList();

        return FilterOrReturn(taskList, filteredTasks);
    }

    /// <summary>
    /// Task filter type.
    /// </summary>
    enum DailyLessonTaskFilter
    {
        UserLevel,
        UserRating,
        AverageRating,
    }

    static List<DailyLessonTaskFilter> GetFiltersByTaskType(DailyLessonTaskType taskType)
    {
        switch (taskType)
        {
            case DailyLessonTaskType.WarmUp:
            case DailyLessonTaskType.Revision:
                // WarmUp and Revision also filter on average rating. Bonus, which reaches the
                // default, uses only level and user rating.
                return new List<DailyLessonTaskFilter>() { DailyLessonTaskFilter.UserLevel, DailyLessonTaskFilter.UserRating, DailyLessonTaskFilter.AverageRating };

            default:
                return new List<DailyLessonTaskFilter>() { DailyLessonTaskFilter.UserLevel, DailyLessonTaskFilter.UserRating };
        }
    }

    Task GetActiveLesson()
    {
        var sillabus = SingletonBehaviour<SyllabusManager>.Instance.Syllabus;

        var selectedCategory = GetRecommendedPath(sillabus);

        var mission = GetSuitableActiveMission(sillabus.GetRootMission(), selectedCategory);

        // Side effect: the chosen mission becomes LastMissionClicked, so later calls without
        // ChosenPath will prefer its category.
        DailyLessonStatsScreenRoot.LastMissionClicked = mission.Id;

        var activeLesson = mission.GetTaskById(mission.GetNextActiveLessonId());

        // A completed or missing next lesson yields null, so HasTask(NewContent) is false.
        if (activeLesson != null && !activeLesson.IsCompleted)
        {
            return activeLesson;
        }

        return null;
    }

    // Get path chosen by the user, or the one of the last mission played,
    // or the one with the highest level
    string GetRecommendedPath(MissionSillabus sillabus)
    {
        // Falls back from the explicit choice, to the last mission's category, to the
        // highest-level category.
        string recommendedPath = ChosenPath ?? GetPathFromLastMissionPlayed(sillabus) ?? GetPathFromMasterLevel(sillabus);

        // For any instrument other than Voice, the Knowledge path is swapped for Lead once the
        // master level reaches 1.
        if (ProfileManager.CurrentInstrument != Instrument.Voice && recommendedPath == EntryMusicalCategory.Knowledge.ToString() && SingletonBehaviour<ProfileManager>.Instance.Current.MasterLevel >= 1)
        {
            return EntryMusicalCategory.Lead.ToString();
        }

        return recommendedPath;
    }

    public static string GetPathFromLastMissionPlayed(MissionSillabus sillabus)
    {
        // Returning null lets the ?? chain in GetRecommendedPath fall through to the next source.
        if (String.IsNullOrEmpty(DailyLessonStatsScreenRoot.LastMissionClicked))
        {
            return null;
        }
        
        var mission = sillabus.GetMissionById(DailyLessonStatsScreenRoot.LastMissionClicked);
        if (mission == null)
        {
            return null;
        }

        return mission.Category;
    }

    static MissionNode GetSuitableActiveMission(MissionNode currentMission, string targetCategory)
    {
        // If no mission has the category, or the first match is locked, the starting mission (the
        // root, as called) is returned.
        var targetMission = GetMissionInTreeWithCategory(currentMission, targetCategory);

        // If category was not found => return current mission
        if (targetMission == null || targetMission.IsLocked)
        {
            return currentMission;
        }

        var lastPickedMission = targetMission;
        var childMission = GetChildMissionInTreeWithCategory(targetMission, targetCategory);

        // Try to find a downmission available to play
        while (childMission != null)
        {
            lastPickedMission = childMission;
            childMission = GetChildMissionInTreeWithCategory(childMission, targetCategory);
        }

        // Check if child mission is a skillTest and if the parent mission is not fully complete. In this case, we want to give priority to the parent mission first.
        if (lastPickedMission.IsSkillTest && lastPickedMission.ParentMission.CompletionRate < 1)
        {
            return lastPickedMission.ParentMission;
        }

        return lastPickedMission;
    }

    static MissionNode GetChildMissionInTreeWithCategory(MissionNode currentMission, string targetCategory)
    {
        var missions = currentMission.GetChildren(false);
        // Takes the first match in the order GetChildren returns, so sibling order decides which
        // branch the descent follows.
        var targetMission = missions.FirstOrDefault(mission => mission.Category == targetCategory && !mission.IsLocked);

        return targetMission;
    }

    static MissionNode GetMissionInTreeWithCategory(MissionNode currentMission, string targetCategory)
    {
        // Depth-first pre-order search that returns the first match even if it is locked; the
        // caller checks the lock.
        if (currentMission.Category == targetCategory)
        {
            return currentMission;
        }

        // Get available missions of the category
        var missions = currentMission.GetChildren(false);
        foreach (var child in missions)
        {
            var foundMission = GetMissionInTreeWithCategory(child, targetCategory);
            // Mission with corresponding category found -> return found mission
            if (foundMission != null)
            {
                return foundMission;
            }
        }

        return null;
    }

    static string GetPathFromMasterLevel(MissionSillabus sillabus)
    {
        var levelPerCategory = new Dictionary<string, float>();

        // Build a Category -> User level dictionary
        var missionsCategory = sillabus.GetMissionsDictionary().Values.Select(x => x.Category).Distinct();
        var profile = SingletonBehaviour<ProfileManager>.Instance.Current;
        foreach (var category in missionsCategory)
        {
            levelPerCategory.Add(category, profile.GetLevelForCategory(category));
        }

        // Returns category with the highest level
        return levelPerCategory.OrderByDescending(x => x.Value).FirstOrDefault().Key;
    }

    /// <summary>
    /// True when every mission is a start or knowledge node, a skill test, or unlocked. An empty
    /// syllabus also returns true.
    /// </summary>
    public static bool IsAllMissionPlayed(MissionSillabus sillabus) =>
        sillabus.GetMissionsDictionary().Values.All(x => x.IsStartOrKnowledge || x.IsSkillTest || !x.IsLocked);
}
