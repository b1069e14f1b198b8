/*
 * Picks a random skill-test song that matches the parent mission's category and the task's level
 * each time Play runs, then starts it with default play settings.
 */
using System.Collections.Generic;
using Privaren.Logic.SongCacheManagers;

namespace Privaren.Models
{
    public class SkilltestTask : BaseTask
    {
        public SkilltestTask(
            MissionObject parentMission,
            string type,
            Dictionary<string, object> data)
            : base(parentMission, type, data)
        {
        }

        /// <summary>
        /// The song related to this task.
        /// </summary>
        public SongData Song { get; private set; }

        /// <summary>
        /// Reads ParentMission.Category, so a parent mission is needed; the value is formatted
        /// before it is compared with song categories.
        /// </summary>
        public string Category
        {
            get
            {
                return StringUtils.ProperlyFormatCategory(ParentMission.Category);
            }
        }

        private void UpdateSongData()
        {
            List<SongData> skilltestSongs = SingletonBehaviour<SongDataManager>.Instance.SkilltestSongs;

            // Filter songs by skilltest-song-pack's category and level
            List<SongData> filteredSongs = new List<SongData>();

            for (int i = 0; i < skilltestSongs.Count; ++i)
            {
                // The category match ignores case under the current culture, and the level must be
                // equal, so a level-3 task only sees level-3 songs.
                if (skilltestSongs[i].Category.Equals(this.Category, System.StringComparison.CurrentCultureIgnoreCase)
                    && skilltestSongs[i].Level == this.Level)
                {
                    filteredSongs.Add(skilltestSongs[i]);
                }
            }

            // Pick a random song from the list.
            if (filteredSongs.Count > 0)
            {
                // Unity's integer Range excludes the maximum, which gives an index from 0 to Count
                // - 1.
                int randomIndex = UnityEngine.Random.Range(0, filteredSongs.Count);
                this.Song = filteredSongs[randomIndex];
            }
            else
            {
                this.Song = null;
            }
        }

        /// <summary>
        /// Picks a skill test song and plays it.
        /// </summary>
        public void Play()
        {
            // The song is picked again on each call, so successive plays can start different
            // songs. With no match, Song becomes null and nothing starts.
            this.UpdateSongData();

            if (this.Song == null)
            {
                UnityEngine.Debug.LogWarning("Could not get skill test song for category "
                    + Category + ", level = " + Level);

                return;
            }

            SongPlayer.TryStartSongPlay(this.Song, PlaySettings.GetDefault(), null);
        }
    }
}
