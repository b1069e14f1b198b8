using System.Collections.Generic;
using System.Linq;
using MusicScore;

/// <summary>
/// The chords of a loaded song, read from its score's exercise part: each named chord once, with the
/// frets (and fingers, where the score gives them) of the first place it is played.
/// </summary>
public static class SongDataUtility
{
	/// <summary>
	/// The score's harmony events with the notes sounding at their onset, in playing order, then the
	/// chord-diagram regions of the part; a name already taken is skipped.
	/// </summary>
	public static List<ReadonlyFretAction> GetChords(SongData songData)
	{
		var chords = new List<ReadonlyFretAction>();
		Part part = songData.Score.Parts[songData.ExerciseTrackId];

		foreach (Measure measure in part.Measures)
		{
			foreach (List<MeasureTickable> group in measure.GetNoteAndHarmonyEventGroups())
			{
				HarmonyEvent harmonyEvent = group.OfType<HarmonyEvent>().FirstOrDefault();
				List<Note> notes = group.OfType<Note>().ToList();
				if (harmonyEvent == null || notes.Count == 0)
				{
					continue;
				}
				AddChord(chords, harmonyEvent.Item.GetDisplayString(), notes.GetFrets(), GetFingers(notes));
			}
		}

		foreach (ScoreRegion region in part.ScoreRegions)
		{
			if (region.RegionType == ScoreRegionType.ArpeggioAreaWithDiagram)
			{
				AddChord(chords, region.Name, region.Frets, null);
			}
		}
		return chords;
	}

	/// <summary>The open-string notes of the song's exercise track.</summary>
	public static sbyte[] GetTuningNotes(SongData songData)
	{
		return songData.Score.GetTuningNotes(songData.ExerciseTrackId);
	}

	private static void AddChord(List<ReadonlyFretAction> chords, string name, sbyte[] frets, sbyte[] fingers)
	{
		if (string.IsNullOrEmpty(name) || frets == null || chords.Any(c => c.ChordName == name))
		{
			return;
		}
		// Strings that are played are strummed; the others are left out.
		ActionType[] actions = frets.Select(f => f >= 0 ? ActionType.Unspecified : ActionType.None).ToArray();
		chords.Add(new ReadonlyFretAction(frets, fingers ?? new sbyte[frets.Length], actions, name));
	}

	/// <summary>The finger of the first note on each string, 0 where the score gives none.</summary>
	private static sbyte[] GetFingers(List<Note> notes)
	{
		var fingers = new sbyte[notes.Max(n => n.StringAndFret.StringIndex) + 1];
		foreach (Note note in notes)
		{
			int stringIndex = note.StringAndFret.StringIndex;
			if (fingers[stringIndex] == 0 && note.Finger.HasValue && note.Finger.Value != Fingering.Tied)
			{
				fingers[stringIndex] = (sbyte)note.Finger.Value;
			}
		}
		return fingers;
	}
}
