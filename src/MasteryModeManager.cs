using UnityEngine;
using UniRx;
using Drasaren.WelEvaluator;

/// <summary>
/// A static class that stores the mode we are currently at. Advisable to use this one in the entire app and not the actual components because of smartness
/// </summary>
public static class MasteryModeManager
{
	/// <summary>
	/// Values 0 to 2 double as slider positions and SliderIcons indices. Inactive sits below that
	/// range and is what Enabled tests against.
	/// </summary>
	public enum Mastery
	{
		Inactive = -1,
		HiddenBallAndTiming = 0,
		HiddenChordNamesAndColors = 1,
		AllHidden = 2
	}

	private static Mastery mode = Mastery.Inactive;

	public static Mastery Level
	{
		get { return mode; }
		set
		{
			// Publishes on every assignment, even when the level is unchanged.
			mode = value;
			LevelChanged.OnNext(value);
		}
	}

	public static bool Enabled
	{
		get { return (int)Level > (int)Mastery.Inactive; }
	}

	public static Subject<Mastery> LevelChanged = new Subject<Mastery>();
	public static ReactiveProperty<bool> Auto = new ReactiveProperty<bool>(false);

	/// <summary>
	/// Length of the measure containing time: the next bar's first beat position minus this bar's.
	/// It needs a bar after that measure.
	/// </summary>
	public static System.TimeSpan GetMeasureDuration(System.TimeSpan time)
	{
		var tempoTrack = LanleTor.Instance.GetExerciseSong().TempoTrack;
		var measureIndex = tempoTrack.GetMeasureIndex(time);
		return tempoTrack.BeatPositions[tempoTrack.BarStartIndices[measureIndex + 1]] - tempoTrack.BeatPositions[tempoTrack.BarStartIndices[measureIndex]];
	}

	/// <summary>
	/// Requires the evaluation flag, guitar or bass, a non-user song with nonzero level, and no
	/// chords.
	/// </summary>
	public static bool IsMasteryModeAvailable()
	{
		if (!VariableDeclarations.Retention.MasteryMode)
		{
			return false;
		}
		var instrument = ProfileManager.CurrentInstrument;
		if (instrument != Instrument.Guitar && instrument != Instrument.Bass)
		{
			return false;
		}
		var song = EvaluationInput.Latest.LoadedSongData.SongAndScore;
		if (song.Song.Type == Song.SongType.PrivarenUserSong || song.Song.Level == 0)
		{
			return false;
		}
		// only songs without any chords
		var chords = GuitarFreaksDiagramsHelper.GetChordDiagramBeatsList(song);
		return chords.Count == 0;
	}
}
