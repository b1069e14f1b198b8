/*
 * Holds the global mastery-mode hiding level as static state. Setting Level stores it and
 * publishes it on LevelChanged, Enabled is true above Inactive, and IsAvailable decides whether an
 * exercise can use the mode.
 */
using System;
using static Song;
using UniRx;

public static class MasteryMode
{
	public enum HidingLevel
	{
        Inactive = -1,
		HiddenBallAndTiming = 0,
		HiddenChordNamesAndColors = 1,
		AllHidden = 2
	}

	private static HidingLevel level = HidingLevel.Inactive;

    public static Subject<HidingLevel> LevelChanged = new Subject<HidingLevel>();

    public static ReactiveProperty<bool> Auto = new ReactiveProperty<bool>(false);

	public static HidingLevel Level
	{
		get
		{
			return level;
		}
		set
		{
			level = value;
            // Publishes on every set, even when the value is unchanged.
            LevelChanged.OnNext(value);
		}
	}

	public static bool Enabled
	{
		get
		{
			return Level > HidingLevel.Inactive;
		}
	}

	public static bool IsAvailable(ExerciseDataNew context)
	{
		// Requires the feature flag, bass or guitar, a non-null context, a song that is not a user
		// song, a song level above zero, and no chord-diagram beats.
		return VariableDeclarations.Retention.MasteryMode && (ProfileManager.CurrentInstrument == Instrument.Bass || ProfileManager.CurrentInstrument == Instrument.Guitar) && context != null && context.Song.Type != SongType.PrivarenUserSong && context.Song.Level > 0 && GuitarFreaksDiagramsHelper.GetChordDiagramBeatsList(context).Count == 0;
	}

}
