/*
 * Keeps four content choices (backing track path, score path, track id, click file path) in fields
 * and writes each setter's value through to a saved player preference under its own key. Until
 * Load runs, the getters return field defaults (null or 0), not the saved values.
 */
using UnityEngine;

namespace ContentTest
{
	/// <summary>
	/// Intermediate class for setting/getting player preferences in a coherent manner
	/// so that repeated use of pieces of content can be made quicker.
	/// </summary>
	public class ExerciseAndTrackSettings : UserSelectedContentSources
	{
		readonly PlayerPref<string> BackingTrackPathPref = new PlayerPref<string>("BackingTrackFilePathKey", string.Empty);
		readonly PlayerPref<string> ScorePathPref = new PlayerPref<string>("ScoreFilePathKey", string.Empty);
		readonly PlayerPref<int> TrackIdPref = new PlayerPref<int>("TrackIdKey", 0);
		readonly PlayerPref<string> ClickFilePathPref = new PlayerPref<string>("ClickFilePathKey", string.Empty);

		public string BackingTrackPath { get { return _backingTrackPath; } set { _backingTrackPath = value; BackingTrackPathPref.Value = value; } }
		public string ScorePath { get { return _scorePath; } set {_scorePath = value; ScorePathPref.Value = value;} }
		public int TrackId { get { return _trackId; } set { _trackId = value; TrackIdPref.Value = value; } }
		public string ClickFilePath { get { return _clickFilePath; } set { _clickFilePath = value; ClickFilePathPref.Value = value; } }

		/// <summary>
		/// Copies each saved preference straight into its field without going through the setters,
		/// so nothing is written back. A key that was never set yields its declared default: an
		/// empty string, or 0.
		/// </summary>
		public void Load()
		{
			_backingTrackPath = BackingTrackPathPref.Value;
			_scorePath = ScorePathPref.Value;
			_trackId = TrackIdPref.Value;
			_clickFilePath = ClickFilePathPref.Value;
		}

		private string _backingTrackPath;
		private string _scorePath;
		private int _trackId;
		private string _clickFilePath;
	}
}
