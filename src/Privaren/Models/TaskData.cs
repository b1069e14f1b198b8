/*
 * JSON model for one song-task entry, alternatives included. Newtonsoft fills it, and the flag
 * fields treat 1 as on, so the boolean properties turn the raw values into settings.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Privaren.Models
{
    public class TaskData
    {
        public TaskData()
        {
        }

        [JsonProperty("alternative_songs")]
        public List<TaskData> AlternativeSongs;

        [JsonProperty("song")]
        public string SongId { get; private set; }

        public string StartMode;

        public int ChordDiagrams;

        public string TimingTexts;

        public int Notation;

        public List<string> Genres;

        public int DisableBallBouncingBeforeSongStart;

        public int EnableNoteDurationVisualisation;

        /// <summary>
        /// Only the exact string "practice" selects Practice; null or any other value means Play.
        /// </summary>
        public BaseTask.StartMode TaskStartMode
        {
            get
            {
                return StartMode == "practice"
                    ? BaseTask.StartMode.Practice
                    : BaseTask.StartMode.Play;
            }
        }

        public bool ShowChordDiagrams
        {
            get { return ChordDiagrams == 1; }
        }

        public bool UseGentleTimingTexts
        {
            get
            {
                // True only for the exact value "beginner".
                return !String.IsNullOrEmpty(TimingTexts) && TimingTexts == "beginner";
            }
        }

        public bool IsBallBouncingBeforeSongDisabled
        {
            get { return DisableBallBouncingBeforeSongStart == 1; }
        }

        public bool IsNoteDurationVisualisationEnabled
        {
            get { return EnableNoteDurationVisualisation == 1; }
        }

        /// <summary>
        /// Checks whether this task data has the given genre.
        /// </summary>
        /// <param name="genre">genre value to be checked</param>
        /// <returns>true if the task data contains the indicated genre</returns>
        public bool HasGenre(Genre genre)
        {
            // An entry with no genres matches only Genre.None. Otherwise the genre is converted to
            // its string form and looked up in the list.
            if (this.Genres == null || this.Genres.Count == 0)
            {
                return genre == Genre.None;
            }

            return this.Genres.Contains(GenreConverter.GenreToString(genre));
        }
    }
}
