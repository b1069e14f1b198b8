/*
 * Turns fret numbers into label strings, reusing a lazily built table of 32 strings for frets
 * 0–31. It also turns a string and fret into a MIDI note and pitch-class name from the current
 * exercise song's open-string notes.
 */
using LanleTor;

public static class FretLabels
{
	private const int CachedFretLabelCount = 32;

	private static string[] cachedFretLabels;

	private static readonly string[] PitchClassNames = new string[12]
	{
		"C", "C#", "D", "Eb", "E", "F", "F#", "G", "G#", "A",
		"Bb", "B"
	};

	private static void CreateFretLabelCache()
	{
		cachedFretLabels = new string[32];
		for (int i = 0; i < cachedFretLabels.Length; i++)
		{
			cachedFretLabels[i] = i.ToString();
		}
	}

	public static string GetFretLabel(int fretNumber)
	{
		if (cachedFretLabels == null)
		{
			CreateFretLabelCache();
		}
		// Frets 0–31 come from the cache, while fret 40 falls through to a new string.
		if (fretNumber < cachedFretLabels.Length)
		{
			return cachedFretLabels[fretNumber];
		}
		return fretNumber.ToString();
	}

	public static string GetNoteName(int stringIndex, int fretNumber)
	{
		int midiNote = GetMidiNote(stringIndex, fretNumber);
		// Example: open note 40 plus fret 5 gives 45, and 45 % 12 = 9 selects "A".
		return PitchClassNames[midiNote % 12];
	}

	public static int GetMidiNote(int stringIndex, int fretNumber)
	{
		sbyte[] openStringMidiNotes = LanleTor.Instance.GetExerciseSong().GetWelEvaluator().GetOpenStringMidiNotes();
		// Each fret adds one semitone to that string's open MIDI note.
		return openStringMidiNotes[stringIndex] + fretNumber;
	}
}
