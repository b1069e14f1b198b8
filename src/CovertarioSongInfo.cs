/*
 * Works out the pitch and time bounds of a song made of sections of notes and resolves each note's
 * MIDI value. GetBounds walks every non-empty section and asks each note for its display MIDI
 * value, and also its harmony value when HarmonyOffset is set. That display value maps the note's
 * type onto the global voice range. Sections are overlaid rather than chained in time, so the
 * width comes from the longest section.
 */
using System.Collections.Generic;
using UnityEngine;

public class CovertarioSongInfo : UnassignedMidiInfo
{
	public List<MidiSection> Steps { get; set; }

	public Rect GetBounds(float verticalNoteMargin, float horizontalMargin)
	{
		// this assumes a highest midi of 127 and a lowest midi of 0
		float lowestMidi = -1f;
		float highestMidi = -1f;
		float totalDuration = 0f;

		for (int s = 0; s < Steps.Count; s++)
		{
			MidiSection section = Steps[s];
			if (section.MidiInfo == null || section.MidiInfo.Count == 0)
			{
				continue;
			}

			float sectionDuration = 0f;
			// consider the whole range of the section
			for (int n = 0; n < section.MidiInfo.Count; n++)
			{
				MidiNoteInfo note = section.MidiInfo[n];
				int midiValue = note.GetDisplayMidiValue();
				int highestMidiValue = midiValue;
				int lowestMidiValue = midiValue;
				if (note.HarmonyOffset != 0)
				{
					int harmonyMidi = note.GetHarmonyMidiValue();
					highestMidiValue = Mathf.Max(midiValue, harmonyMidi);
					lowestMidiValue = Mathf.Min(midiValue, harmonyMidi);
				}

				sectionDuration += section.MidiInfo[n].Duration;

				if (lowestMidi < 0 || lowestMidiValue < lowestMidi)
				{
					lowestMidi = lowestMidiValue;
				}

				if (highestMidi < 0 || highestMidiValue > highestMidi)
				{
					highestMidi = highestMidiValue;
				}
			}
			// Taking the maximum rather than the sum lines all sections up from time zero.
			totalDuration = Mathf.Max(totalDuration, sectionDuration);
		}

		// incorporate the margin and bounds defined by the lowest and highest midi notes in midi space
		lowestMidi = Mathf.Max(0f, lowestMidi - verticalNoteMargin);
		highestMidi = Mathf.Min(127f, highestMidi + verticalNoteMargin);

		// The left margin is added to the width, so the right edge sits exactly at totalDuration
		// with no right margin. For notes 60 to 67 with a vertical margin of 2, the rect has y 58
		// and height 11.
		return new Rect(-horizontalMargin, lowestMidi, totalDuration + horizontalMargin, highestMidi - lowestMidi);
	}
}

public class MidiSection
{
	public string SectionTitle { get; set; }
	public SectionType Type { get; set; }
	public List<MidiNoteInfo> MidiInfo { get; set; }
	public List<MidiTextInfo> MessageInfo { get; set; }
}

public class MidiNoteInfo
{
	public MidiNoteType Type { get; set; }
	public float NormalizedOffset { get; set; }
	public int MidiValue { get; set; }  // only used if type is set to absolute
	public int MidiOffset { get; set; }  // only used if type is not set to normalized
	public float Duration { get; set; }
	public bool IsHidden { get; set; }
	public int HarmonyOffset { get; set; }

	/// <summary>
	/// Maps the note into the given range. For example, Normalized 0.5 in the range 48 to 72 gives
	/// 48 + round(24 × 0.5) = 60. OffsetFromMiddle uses integer division, and Invalid or unknown
	/// types give 48.
	/// </summary>
	public int GetMidiValue(int lowestMidi, int highestMidi)
	{
		switch (Type)
		{
			case MidiNoteType.Invalid:
				return 48;
			case MidiNoteType.Normalized:
				int range = highestMidi - lowestMidi;
				int offset = Mathf.RoundToInt(range * NormalizedOffset);
				return lowestMidi + offset;
			case MidiNoteType.OffsetFromBase:
				return lowestMidi + MidiOffset;
			case MidiNoteType.OffsetFromMiddle:
				int middle = (lowestMidi + highestMidi) / 2;
				return middle + MidiOffset;
			case MidiNoteType.OffsetFromTop:
				return highestMidi - MidiOffset;
			case MidiNoteType.OffsetFromBestC:
				int bestC = MidiKeyInfo.GetBestCMidiInKey(0, lowestMidi, highestMidi);
				return bestC + MidiOffset;
			case MidiNoteType.Absolute:
				return MidiValue;
			default:
				return 48;
		}
	}

	public int GetDisplayMidiValue()
	{
		// Resolves against the configured voice range, so the result changes whenever those
		// settings change.
		return GetMidiValue(GamificationSettings.VoiceLowestMidi.Value, GamificationSettings.VoiceHighestMidi.Value);
	}

	public int GetHarmonyMidiValue()
	{
		int displayMidi = GetDisplayMidiValue();
		// HarmonyOffset is added in semitones to the display value, so it may be negative.
		int harmonyMidi = HarmonyOffset;
		int fullMidi = displayMidi + harmonyMidi;
		return fullMidi;
	}
}

public class MidiTextInfo
{
	public string Text { get; set; }
}
