/*
 * Builds chord-diagram data for an exercise's track in two forms: Guitar Pro Beat objects for tab
 * chords with no chord name, and a settings dictionary for a chord game. GetChordDiagramBeatsList
 * converts the track's part into tab events, keeps one event per distinct string-and-fret pattern,
 * turns each one into a Beat with fingerings and drops beats whose diagram gives a name.
 * GetExerciseChordDiagrams uses the exercise loader instead. It keeps events valid for a chord
 * diagram and distinct by frets. CreateChordGameSettings turns that list into game entries whose
 * frets are relative to a base fret.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicScore;
using PhoneGuitarTab.Tablature.GuitarPro;
using Beat = PhoneGuitarTab.Tablature.GuitarPro.Beat;
using ChordDiagram = PhoneGuitarTab.Tablature.GuitarPro.ChordDiagram;
using Note = PhoneGuitarTab.Tablature.GuitarPro.Note;

public static class GuitarFreaksDiagramsHelper
{
	public static List<Beat> GetChordDiagramBeatsList(ExerciseDataNew exercise)
	{
		List<Beat> beats = new List<Beat>();
		// A track with no string tuning yields an empty list, not null.
		if (exercise.Score.GetStringTuning(exercise.ExerciseTrackId) != null)
		{
			IEnumerable<TabEvent> tabEvents = GuitarFreaksDiagramsHelper.GetTabEvents(exercise);
			beats = GuitarFreaksDiagramsHelper.KeepBeatsWithoutChordName(GuitarFreaksDiagramsHelper.ToBeats(tabEvents)).ToList<Beat>();
		}
		return beats;
	}

	/// <summary>
	/// Events are grouped by their joined string-and-fret text, and the first event of each group
	/// is kept, in order of first appearance.
	/// </summary>
	private static IEnumerable<TabEvent> DistinctByFrets(List<TabEvent> tabEvents)
	{
		return from g in tabEvents
		group g by GuitarFreaksDiagramsHelper.GetFretsKey(g) into g
		select g.First<TabEvent>();
	}

	public static sbyte[] GetTuningNotes(ExerciseDataNew exercise)
	{
		// A null exercise or a track with no string tuning yields null.
		if (exercise == null)
		{
			return null;
		}
		var tuning = exercise.Score.GetStringTuning(exercise.ExerciseTrackId);
		return (tuning != null) ? tuning.GetOldFormat() : null;
	}

	private static IEnumerable<Beat> KeepBeatsWithoutChordName(IEnumerable<Beat> beats)
	{
		if (beats == null)
		{
			return null;
		}
		// Keeps only beats whose diagram gives a null or empty chord name.
		return beats.Where(new Func<Beat, bool>(GuitarFreaksDiagramsHelper.HasNoChordName));
	}

	private static IEnumerable<Beat> ToBeats(IEnumerable<TabEvent> tabEvents)
	{
		return from g in tabEvents
		select GuitarFreaksDiagramsHelper.CreateBeat(g);
	}

	private static IEnumerable<TabEvent> GetTabEvents(ExerciseDataNew exercise)
	{
		Part part = exercise.Score.Parts[exercise.ExerciseTrackId];
		MusicScoreTab musicScoreTab = MusicScoreTab.ConvertFromPart(part);
		// Events come from every tab measure of the part.
		List<TabEvent> tabEventsInMeasureRange = musicScoreTab.GetTabEventsInMeasureRange(musicScoreTab.TabMeasures);
		return GuitarFreaksDiagramsHelper.DistinctByFrets(tabEventsInMeasureRange);
	}

	public static List<ReadonlyFretAction> GetExerciseChordDiagrams(ExerciseDataNew exercise)
	{
		ExerciseLoader.Args args = new ExerciseLoader.Args(exercise.Score, exercise.AlignmentMetaDataInfo, exercise.ExerciseTrackId, exercise.Song.Instrument, exercise.StrummingDisplayMode).ForNativeFingering(exercise.Song.Instrument, exercise.Song.Level, exercise.Song.SongMeta.IsMelodyTranscribed, exercise.Song.IsUserSong);
		ExerciseData exerciseData = ExerciseLoader.ScoreToExerciseEvents(args, false);
		// The comparer keeps the first event for each distinct set of frets.
		IEnumerable<ExerciseEvent> source = exerciseData.EnumerateEvents().Where(new Func<ExerciseEvent, bool>(ChordDiagramShower.IsEventValidForChordDiagram)).Distinct(new ExerciseEventFretsEqualityComparer());
		IEnumerable<ReadonlyFretAction> chords = source.Select(new Func<ExerciseEvent, ReadonlyFretAction>(GuitarFreaksDiagramsHelper.CreateChordEntry));
		return chords.ToList<ReadonlyFretAction>();
	}

	/// <summary>
	/// Example: frets [-1,3,5,5,5,3] have fretted frets 3 to 5, a span of 2; the highest fret is
	/// above 4, so the base fret is 3 and the list becomes [-1,1,3,3,3,1]. [0,2,2,1,0,-1] has a
	/// highest fret of 2, so the base stays 0 and the frets are unchanged. A chord spanning more
	/// than 3 frets, such as 1 to 5, is left out.
	/// </summary>
	public static Dictionary<string, object> CreateChordGameSettings(List<ReadonlyFretAction> chords)
	{
		Dictionary<string, object> gameData = new Dictionary<string, object>();
		gameData.Add("gamemode", "once");
		gameData.Add("gametype", "4");
		gameData.Add("time", (object)new List<object>{
			new Dictionary<string, object>{{"unlimited","true"}}});
		List<object> chordEntries = new List<object>();
		foreach (ReadonlyFretAction chord in chords)
		{
			GuitarFreaksDiagramsHelper.FretOffset offset = new GuitarFreaksDiagramsHelper.FretOffset();
			sbyte[] frets = chord.Frets.ToArray();
			Dictionary<string, object> chordEntry = new Dictionary<string, object>();
			chordEntry.Add("name", chord.ChordName);
			offset.BaseFret = 0;
			List<sbyte> frettedFrets = frets.Where(new Func<sbyte, bool>(GuitarFreaksDiagramsHelper.IsFretted)).ToList<sbyte>();
			// A chord with no fretted strings keeps base fret 0 and its raw values.
			if (frettedFrets.Count > 0)
			{
				sbyte lowestFret = frettedFrets.Min();
				sbyte highestFret = frettedFrets.Max();
				if (highestFret - lowestFret > 3)
				{
					continue;
				}
				offset.BaseFret = ((highestFret <= 4) ? 0 : lowestFret);
			}
			List<object> relativeFrets = frets.Select(new Func<sbyte, int>(offset.ToRelativeFret)).Cast<object>().ToList<object>();
			// "fret" holds the base fret and "frets" the relative values as boxed ints.
			chordEntry.Add("fret", offset.BaseFret);
			chordEntry.Add("frets", relativeFrets);
			chordEntries.Add(chordEntry);
		}
		gameData.Add("chords", chordEntries);
		return gameData;
	}

	private static string GetFretsKey(TabEvent tabEvent)
	{
		return string.Join(string.Empty, (from note in tabEvent.Frets.Notes
		select GuitarFreaksDiagramsHelper.NoteToString(note)).ToArray<string>());
	}

	private static bool HasNoChordName(Beat beat)
	{
		return string.IsNullOrEmpty(GuitarProFileTool.GetChordNameFromDiagram(beat.ChordDiagram));
	}

	/// <summary>
	/// Muted strings become fret -1. Slots are filled by position in Notes, not by StringIndex.
	/// Only the first six notes mark Strings, and the slots after the last note are marked unused.
	/// </summary>
	private static Beat CreateBeat(TabEvent tabEvent)
	{
		Beat beat = new Beat();
		List<Note> notes = new List<Note>(tabEvent.Frets.Notes.Count);
		foreach (TabNote tabNote in ((IEnumerable<TabNote>)tabEvent.Frets.Notes))
		{
			Note note = new Note();
			note.FretNumber = ((!tabNote.StringAndFret.IsMuted) ? tabNote.StringAndFret.Fret : -1);
			note.StringIndex = tabNote.StringAndFret.StringIndex;
			notes.Add(note);
		}
		beat.Notes = notes.ToArray();
		// Called before the loop that reads each note's FingeringLeftHand.
		TabFingers.CreateChordFingerings(beat);
		sbyte[] frets = new sbyte[6];
		sbyte[] fingerings = new sbyte[6];
		for (int i = 0; i < 6; i++)
		{
			if (i < beat.Notes.Length)
			{
				frets[i] = (sbyte)beat.Notes[i].FretNumber;
				fingerings[i] = (sbyte)beat.Notes[i].FingeringLeftHand;
				beat.Strings[i] = true;
			}
			else
			{
				frets[i] = -1;
				fingerings[i] = -1;
				beat.Strings[i] = false;
			}
		}
		// A diagram is created only when the event has harmony, so beats without it keep a null
		// ChordDiagram.
		if (tabEvent.Frets != null && tabEvent.Frets.Harmony != null)
		{
			beat.ChordDiagram = new ChordDiagram();
			beat.ChordDiagram.Name = tabEvent.Frets.Harmony.GetDisplayString();
		}
		return beat;
	}

	private static ReadonlyFretAction CreateChordEntry(ExerciseEvent exerciseEvent)
	{
		return new ReadonlyFretAction(exerciseEvent);
	}

	/// <summary>
	/// Open (0) and muted (negative) strings do not count toward the span or the base fret.
	/// </summary>
	private static bool IsFretted(sbyte fret)
	{
		return fret > 0;
	}

	private static string NoteToString(TabNote note)
	{
		return note.StringAndFret.ToString();
	}

	private sealed class FretOffset
	{
		internal int BaseFret;

		internal int ToRelativeFret(sbyte fret)
		{
			// When the base fret is set, a fretted value f becomes f - base + 1, so the base fret
			// shows as 1; open and muted values pass through.
			return (int)((this.BaseFret > 0 && fret > 0) ? (fret - (sbyte)this.BaseFret + 1) : fret);
		}
	}
}
