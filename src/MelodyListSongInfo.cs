/*
 * Describes a melody task as its chaining type plus a list of notes. Each note resolves to a MIDI
 * value, either fixed around middle C or relative to an octave start chosen from the voice range.
 */
using System.Collections.Generic;
using UnityEngine;

public class MelodyListSongInfo : MinigameTaskBase
{
	public ChainingType ChainingType { get; set; }

	public List<MelodyListNote> MidiNotes { get; set; }
}

public class MelodyListNote
{
	private const int _midiValueCDefault = 60;

	public MelodyListNoteType Type { get; set; }
	public int MidiOffset { get; set; }   // only used if type is not set to normalized

	public int GetMidiValue(int lowestMidi, int highestMidi)
	{
		switch (Type)
		{
			case MelodyListNoteType.C:
				return _midiValueCDefault + MidiOffset;
			case MelodyListNoteType.OffsetFromBase:
				// Uses the octave start closest to the centre of the range, and offsets from
				// there.
				int bestC = VoiceRangeHelper.GetOctaveStartClosestToRangeCenter(0, lowestMidi, highestMidi);
				return bestC + MidiOffset;
		}

		// Unhandled types fall back to the same C-based value as type C.
		return _midiValueCDefault + MidiOffset;
	}
}
