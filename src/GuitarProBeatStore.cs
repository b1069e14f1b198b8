/*
 * Holds the Guitar Pro beats loaded so far and provides null-tolerant static queries on notes.
 * Beats are appended through AddBeats until Clear empties the list. FindNoteOnString picks a
 * beat's note by string, and the Is* checks read that note's effects, returning false for a null
 * note or null effects.
 */
using System.Collections.Generic;
using PhoneGuitarTab.Tablature.GuitarPro;

public class GuitarProBeatStore
{
	public List<Beat> LoadedGuitarProBeats { get; private set; }

	public GuitarProBeatStore()
	{
		LoadedGuitarProBeats = new List<Beat>();
	}

	public void Clear()
	{
		LoadedGuitarProBeats.Clear();
	}

	public void AddBeats(List<Beat> beats)
	{
		LoadedGuitarProBeats.AddRange(beats);
	}

	public static Note FindNoteOnString(Beat beat, int stringIndex)
	{
		if (beat == null)
		{
			return null;
		}
		int noteCount = beat.Notes.Length;
		// Returns the first note whose StringIndex matches, or null if no note uses that string.
		for (int i = 0; i < noteCount; i++)
		{
			if (beat.Notes[i].StringIndex == stringIndex)
			{
				return beat.Notes[i];
			}
		}
		return null;
	}

	public static bool IsSlideInto(Note note)
	{
		if (note == null)
		{
			return false;
		}
		if (note.Effects == null)
		{
			return false;
		}
		Slide slide = note.Effects.Slide;
		return slide == Slide.SlideIntoFromAbove || slide == Slide.SlideIntoFromBelow;
	}

	public static bool IsHammerOnPullOff(Note note)
	{
		if (note == null)
		{
			return false;
		}
		if (note.Effects == null)
		{
			return false;
		}
		return note.Effects.HammerOnPullOff;
	}

	public static bool IsHammerOnPullOffOrSlideFromBelow(Note note)
	{
		if (note == null)
		{
			return false;
		}
		if (note.Effects == null)
		{
			return false;
		}
		// Slides into the note from above are excluded here, but IsSlideInto counts them.
		return note.Effects.HammerOnPullOff || note.Effects.Slide == Slide.SlideIntoFromBelow;
	}
}
