/*
 * Wraps a syllabus song task that may offer alternative songs per genre. The main TaskData is
 * parsed from the task dictionary. A selected entry, CurrentSongTaskData plus mainSongId, is
 * switched to the user's genre when an entry explicitly lists it, and SongData, SongId and
 * GetParts follow that selection. Results are read per part from PartResultsManager, the best
 * candidate among the main and alternative songs is chosen, and SetData writes it into task
 * progress.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using NativeInterop;
using Privaren.Logic.SongCacheManagers;

namespace Privaren.Models
{
    public class SongTask : BaseTask
    {
        /// <summary>
        /// TaskData of the currently selected genre entry; Genres reads from it.
        /// </summary>
        public TaskData CurrentSongTaskData;

        /// <summary>
        /// TaskData of the main entry, parsed from the whole task dictionary. Alternative-song and
        /// genre lookups always start from it.
        /// </summary>
        private TaskData _songTaskData;

        /// <summary>
        /// Cached song. The SongData getter fetches it again whenever its id no longer matches
        /// mainSongId.
        /// </summary>
        private SongData _songData;

        /// <summary>
        /// The song id of the main song task.
        /// </summary>
        private string mainSongId;

        /// <summary>
        /// Constructor for the song task case.
        /// </summary>
        /// <param name="parentMission">mission this task belongs to.</param>
        /// <param name="type">type of the task.</param>
        /// <param name="data">dictionary containing the task attributes.</param>
        /// <param name="songData">The song data of the main song task.</param>
        public SongTask(MissionObject parentMission, string type, Dictionary<string, object> data, SongData songData)
            : this(parentMission, type, data)
        {
            // Runs after the three-argument constructor, so the given song replaces any parsed or
            // genre-selected song. CurrentSongTaskData becomes an empty TaskData, which makes
            // Genres return an empty list.
            _songData = songData;
            this.mainSongId = songData.SongId;
            CurrentSongTaskData = new TaskData();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parentMission">mission this task belongs to.</param>
        /// <param name="type">type of the task.</param>
        /// <param name="data">dictionary containing the task attributes.</param>
        public SongTask(MissionObject parentMission, string type, Dictionary<string, object> data)
            : base(parentMission, type, data)
        {
            // Round-trips the dictionary through JSON, so the attribute mappings fill SongId from
            // "song" and AlternativeSongs from "alternative_songs".
            _songTaskData = JsonConvert.DeserializeObject<TaskData>(JsonConvert.SerializeObject(data));
            this.mainSongId = _songTaskData.SongId;
            CurrentSongTaskData = _songTaskData;

            // Switches the selection to an entry that explicitly lists the user's genre setting,
            // if one exists; otherwise the main entry stays selected.
            ForceSelectedGenre(UserSettings.Genre);

            Dictionary<string, object> songData = DataAccess.Get<Dictionary<string, object>>(data, "songData", true);
            if (songData != null)
            {
                _songData = SongDataManager.ParseSongDataFromDictionary(songData);
            }
        }

        /// <summary>
        /// ID of the song related to the current genre for this task.
        /// </summary>
        public string SongId
        {
            get
            {
                return this.mainSongId;
            }
        }

        /// <summary>
        /// Song data of the currently selected song.
        /// </summary>
        public SongData SongData
        {
            get
            {
                // A mismatch occurs after ForceSelectedGenre changes mainSongId, so the next read
                // loads the newly selected song from the manager.
                if (_songData == null || _songData.SongId != mainSongId)
                {
                    _songData = SingletonBehaviour<SongDataManager>.Instance.GetSyllabusSong(mainSongId);
                    if (_songData != null)
                    {
                        _songData.IsFromSyllabus = true;
                    }
                }

                // Free availability is written onto the song object on every read while the task
                // counts as free.
                if (IsFreeSongTask && _songData != null)
                {
                    _songData.Availability = SongData.Availabilities.Free;
                }

                return _songData;
            }
        }

        public List<TaskData> AlternativeSongs
        {
            get
            {
                return _songTaskData.AlternativeSongs;
            }
        }

        public List<string> Genres
        {
            get
            {
                if (CurrentSongTaskData.Genres == null)
                {
                    return new List<string>();
                }
                else
                {
                    return CurrentSongTaskData.Genres;
                }
            }
        }

        public bool IsMultiSongTask
        {
            get
            {
                return _songTaskData.AlternativeSongs != null && _songTaskData.AlternativeSongs.Count > 0;
            }
        }

        /// <summary>
        /// Returns true if song task contains any licensed content.
        /// Returns false if song task is absent or fully catalog content.
        /// </summary>
        public bool IsLicensedContentIncluded
        {
            // Reads SongData, so the selected song must resolve. Alternatives that the manager
            // cannot find are skipped rather than counted.
            get
            {
                // Check first song
                if (SongData.SongMeta.IsLicensed)
                {
                    return true;
                }

                // Check alternative songs
                if (IsMultiSongTask)
                {
                    foreach (TaskData alternative in AlternativeSongs)
                    {
                        SongData alternativeSongData = SingletonBehaviour<SongDataManager>.Instance.GetSyllabusSong(alternative.SongId);
                        if (alternativeSongData == null)
                        {
                            continue;
                        }

                        if (alternativeSongData.SongMeta.IsLicensed)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        public bool IsFreeSongTask
        {
            get
            {
                if (ParentMission == null)
                {
                    return true;
                }

                // Reference comparison: the task is free only inside the syllabus's start-up
                // mission, or when it has no parent mission at all.
                return ParentMission.Syllabus.StartUpMission == ParentMission;
            }
        }

        public List<SongData> GetSongsForGenres(List<Genre> genreIds)
        {
            List<SongData> songs = new List<SongData>();

            // Each genre needs its own explicit entry. Genres without one, or whose song the
            // manager lacks, are left out, so the result can be shorter than the input list.
            foreach (Genre genre in genreIds)
            {
                TaskData taskData = GetGenreTaskData(genre, true);
                if (taskData == null)
                {
                    // Song does not have a track for this genre
                    continue;
                }

                SongData song = SingletonBehaviour<SongDataManager>.Instance.GetSyllabusSong(taskData.SongId);
                if (song == null)
                {
                    continue;
                }

                // Tags the returned song object with the genre it was found for.
                song.Genre = genre;
                songs.Add(song);
            }

            return songs;
        }

        /// <summary>
        /// Return TaskData for a given genre.
        /// </summary>
        /// <param name="genre">musical genre to be filtered.</param>
        /// <param name="exclusiveTask">
        /// If true the genre must be defined explicitly to get back the task.
        /// If false the main song task is returned if no explicit genre
        /// task is found.
        /// </param>
        /// <returns>TaskData with the genre parameter, or null</returns>
        public TaskData GetGenreTaskData(Genre genre, bool exclusiveTask = false)
        {
            // Alternatives are searched in list order, and the first entry that lists the genre
            // wins.
            if (_songTaskData.AlternativeSongs != null && _songTaskData.AlternativeSongs.Count > 0)
            {
                foreach (TaskData task in _songTaskData.AlternativeSongs)
                {
                    if (task.HasGenre(genre))
                    {
                        return task;
                    }
                }
            }

            // The main entry counts as explicit only when it has a genre list that contains the
            // genre. An alternative with no genres still matches Genre.None through HasGenre, but
            // the main entry does not. With exclusiveTask false, the main entry is the fallback.
            if ((_songTaskData.Genres != null && _songTaskData.HasGenre(genre)) || !exclusiveTask)
            {
                return _songTaskData;
            }

            return null;
        }

        public void ForceSelectedGenre(Genre genre)
        {
            TaskData preferredTask = GetGenreTaskData(genre, true);
            // Without an explicit match, the current selection is left unchanged.
            if (preferredTask == null)
            {
                return;
            }

            CurrentSongTaskData = preferredTask;
            mainSongId = preferredTask.SongId;
        }

        public void GetBestResultsInMultiSongTask(
            ref float bestCompletion,
            ref int bestStarCount)
        {
            // If the selected song is missing or has no parts, the ref arguments are left as they
            // were passed in.
            if (SongData != null && SongData.AuxData.PartCount != 0)
            {
                List<TaskData> songTaskList = new List<TaskData>();
                songTaskList.Add(_songTaskData);
                if (AlternativeSongs != null)
                {
                    songTaskList.AddRange(AlternativeSongs);
                }

                // Find the task with the greatest completion, then stars.
                float bestSongTaskCompletion = 0f;
                int bestSongTaskStarCount = 0;
                // Candidates are compared by completion, then by stars on a tie. Because both
                // values start at zero, a result of 0 completion and 0 stars never replaces them.
                // Example: (0.5, 2) and (0.5, 3) give 0.5 with 3 stars.
                foreach (TaskData songTask in songTaskList)
                {
                    UniRx.Tuple<float, int> resultValues = GetResultValuesForSongTask(songTask);
                    if (resultValues.Item1 > bestSongTaskCompletion
                        || (resultValues.Item1 == bestSongTaskCompletion && resultValues.Item2 > bestSongTaskStarCount))
                    {
                        bestSongTaskCompletion = resultValues.Item1;
                        bestSongTaskStarCount = resultValues.Item2;
                    }
                }

                bestStarCount = bestSongTaskStarCount;
                bestCompletion = bestSongTaskCompletion;
            }
        }

        private UniRx.Tuple<float, int> GetResultValuesForSongTask(TaskData songTaskData)
        {
            SongData songData = SingletonBehaviour<SongDataManager>.Instance.GetSyllabusSong(songTaskData.SongId);
            if (songData == null)
            {
                return new UniRx.Tuple<float, int>(0f, 0);
            }

            int versionsDone = 0;
            int versionsStars = 4;
            // Counts the parts with at least one star and keeps the lowest star count over all
            // parts, unplayed ones included. Example: three parts with 2, 2 and 3 stars give
            // completion 3/3 and 2 stars; parts with 2, 0 and 3 give 2/3 and 0 stars.
            for (int i = 0; i < songData.AuxData.PartCount; ++i)
            {
                int projectPartStarCount = PartResultsManager.GetPartResult(SongId, i);
                if (projectPartStarCount > 0)
                {
                    versionsDone++;
                }

                versionsStars = UnityEngine.Mathf.Min(versionsStars, projectPartStarCount);
            }

            float completion = ((float)versionsDone) / SongData.AuxData.PartCount;
            // Stars are reported as 0 when no part has been played.
            return new UniRx.Tuple<float, int>(completion, versionsDone > 0 ? versionsStars : 0);
        }

        public void SelectBestResultAndSetData(
            bool saveProfile,
            bool updateMissionBecauseProgressChanged,
            bool forwardProgressToMission)
        {
            float bestCompletion = 0f;
            int bestStarCount = 0;
            // When the best-result search does nothing, both values stay 0, so SetData writes zero
            // progress.
            GetBestResultsInMultiSongTask(ref bestCompletion, ref bestStarCount);

            SetData(bestCompletion, bestStarCount, saveProfile, updateMissionBecauseProgressChanged, false);

            // Sends mission progress again on request, in addition to any update that a star
            // change in SetData already triggered.
            if (ParentMission != null && forwardProgressToMission)
            {
                ParentMission.UpdateAndSendMissionProgress();
            }
        }

        public override List<TaskPart> GetParts()
        {
            SongData data = SingletonBehaviour<SongDataManager>.Instance.GetSyllabusSong(
                SongId);

            // Without a known song, or with zero parts, the single part from BaseTask.GetParts is
            // used.
            if (data == null || data.AuxData.PartCount == 0)
            {
                return base.GetParts();
            }

            List<TaskPart> list = new List<TaskPart>();
            for (int i = 0; i < data.AuxData.PartCount; ++i)
            {
                int projectPartResult = PartResultsManager.GetPartResult(
                   SongId,
                   i);

                // A task with gold stars shows 4 on every part. Otherwise each part shows its
                // stored result and counts as done once it has at least one star.
                list.Add(new TaskPart(
                        i,
                        HasGoldStars ? 4 : projectPartResult,
                        projectPartResult > 0));
            }

            return list;
        }
    }
}
