using System.Collections.Generic;
using UnityEngine;

namespace GameLogic.Task {
	/// <summary>
	/// A task based on playing a song.
	/// </summary>
	public class TaskPlaySong : BaseTask {
		/// <summary>
		/// Constructor with already known song data.
		/// </summary>
		public TaskPlaySong(Mission ParentMission, string type, Dictionary<string, object> dict, SongMeta songData) : this(ParentMission, type, dict) {
			// The chained constructor runs first, so SongData is set after all other fields are
			// parsed.
			SongData = songData;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public TaskPlaySong(Mission ParentMission, string type, Dictionary<string, object> dict) : base(ParentMission, type, dict) {
			SongId = ConversionHelper.Get<string>(dict, "song", false, null);
			// Any value other than "practice", including a missing one, gives Play.
			string startMode = ConversionHelper.Get<string>(dict, "startMode", true, "play");
			StartMode = startMode != "practice" ? StartModes.Play : StartModes.Practice;
			// Only "normal" or a missing key enables timing texts.
			TimingTextsAreEnabled = ConversionHelper.Get<string>(dict, "timingTexts", true, "normal") == "normal";
			// These flags are integers in the data; any nonzero value means true.
			ShowChordDiagrams = ConversionHelper.Get<int>(dict, "chordDiagrams", true, 0) != 0;
			IsBallBouncingBeforeSongDisabled = ConversionHelper.Get<int>(dict, "disableBallBouncingBeforeSongStart", true, 0) != 0;
			IsNoteDurationVisualisationEnabled = ConversionHelper.Get<int>(dict, "enableNoteDurationVisualisation", true, 0) != 0;
		}

		/// <summary>
		/// ID of the song this task plays
		/// </summary>
		public string SongId { get; private set; }

		/// <summary>
		/// The start mode of the song
		/// </summary>
		public StartModes StartMode { get; private set; }
		
		/// <summary>
		/// Determines whether chord diagrams are displayed
		/// </summary>
		public bool ShowChordDiagrams { get; private set; }

		/// <summary>
		/// Determines whether the timing texts are displayed (otherwise showing cubes and circles which'll transform)
		/// </summary>
		public bool TimingTextsAreEnabled { get; private set; }

		/// <summary>
		/// Determines whether the ball bouncing before the song begins is disable
		/// </summary>
		public bool IsBallBouncingBeforeSongDisabled { get; private set; }

		/// <summary>
		/// If this is set, the song keyboard will display the interval between two consecutive notes
		/// </summary>
		public bool IsNoteDurationVisualisationEnabled { get; private set; }

		/// <summary>
		/// Data of a song.
		/// </summary>
		public SongMeta SongData { get; private set; }

		/// <summary>
		/// Calculates the progress and updates the task with it.
		/// </summary>
		/// <param name="saveToDisk">Whether the profile is saved after a change</param>
		/// <param name="notifyParent">Passed to the parent mission when the task gets completed</param>
		public void UpdateProgress(bool saveToDisk, bool notifyParent) {
			// These zeros are what the task gets when the song is unknown or has no parts, because
			// GetProgress then leaves them unchanged.
			float completion = 0f;
			int stars = 0;
			GetProgress(ref completion, ref stars);
			UpdateProgress(completion, stars, saveToDisk, notifyParent);
		}

		/// <summary>
		/// Calculates the progress from the stars of the song's parts.
		/// </summary>
		/// <param name="completion">The completion in percent [0; 1]</param>
		/// <param name="stars">The lowest number of stars of the song's parts</param>
		public void GetProgress(ref float completion, ref int stars) {
			SongMeta songMeta = SongDataManager.Instance.GetSong(SongId);
			if (songMeta != null && songMeta.AuxData.PartCount != 0) {
				int completedParts = 0;
				// The search starts at 4, so stars never exceed 4. Unplayed parts count as 0 and
				// pull the minimum down. Part stars 3,2,0 give 0 stars and completion 2/3; part
				// stars 3,2,3 give 2 stars and completion 1.
				int minimumStars = 4;
				for (int partIndex = 0; partIndex < songMeta.AuxData.PartCount; ++partIndex) {
					int starsForPart = SongProgressInfo.GetNumberOfStarsForPart(SongId, partIndex);
					if (starsForPart > 0) {
						++completedParts;
					}
					minimumStars = Mathf.Min(minimumStars, starsForPart);
				}

				stars = completedParts > 0 ? minimumStars : 0;
				completion = (float)completedParts / songMeta.AuxData.PartCount;
			}
		}
	}
}
