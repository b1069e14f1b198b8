using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns the notes of a chase-the-note workout into MIDI numbers for this singer. A note is given
/// absolutely, as an offset from the bottom, middle or top of the singer's saved voice range or
/// from the C nearest its middle, or as a fraction of the range (0 the bottom, 1 the top). A harmony
/// note lies HarmonyOffset semitones above its root.
/// </summary>
public static class ChaseNoteExtensions
{
    public static int GenerateMidiValue(this MidiInformation note)
    {
        int lowest = PrivarenSettings.VoiceLowestMidiValue;
        int highest = PrivarenSettings.VoiceHighestMidiValue;
        switch (note.Type)
        {
            case MidiValueType.Absolute:
                return note.MidiValue;
            case MidiValueType.OffsetFromBase:
                return lowest + note.MidiOffset;
            case MidiValueType.OffsetFromMiddle:
                return (lowest + highest) / 2 + note.MidiOffset;
            case MidiValueType.OffsetFromTop:
                return highest + note.MidiOffset;
            case MidiValueType.OffsetFromBestC:
                return VoiceRangeHelper.GetOctaveStartClosestToRangeCenter(0, lowest, highest) + note.MidiOffset;
            case MidiValueType.Normalized:
                return Mathf.RoundToInt(Mathf.Lerp(lowest, highest, note.NormalizedOffset));
            default:
                return note.MidiValue;
        }
    }

    public static int GenerateHarmonyMidiValue(this MidiInformation note)
    {
        return note.GenerateMidiValue() + note.HarmonyOffset;
    }

    /// <summary>
    /// The MIDI area the workout's notes (roots and harmonies) fill: x from 0 over the longest
    /// step, y from the lowest note to one above the highest, widened by the margins on each side.
    /// </summary>
    public static Rect GetVisibleMidiArea(this ChaseNoteData data, float timeMargin, float noteMargin)
    {
        int lowest = int.MaxValue;
        int highest = int.MinValue;
        float longestStep = 0f;
        foreach (ChaseNote step in data.Steps ?? new List<ChaseNote>())
        {
            float stepDuration = 0f;
            foreach (MidiInformation note in step.MidiInfo ?? new List<MidiInformation>())
            {
                int root = note.GenerateMidiValue();
                int harmony = note.GenerateHarmonyMidiValue();
                lowest = Mathf.Min(lowest, Mathf.Min(root, harmony));
                highest = Mathf.Max(highest, Mathf.Max(root, harmony));
                stepDuration += note.Duration;
            }
            longestStep = Mathf.Max(longestStep, stepDuration);
        }
        if (lowest > highest)
        {
            lowest = PrivarenSettings.VoiceLowestMidiValue;
            highest = PrivarenSettings.VoiceHighestMidiValue;
        }
        return new Rect(-timeMargin, lowest - noteMargin, longestStep + 2f * timeMargin, highest + 1 - lowest + 2f * noteMargin);
    }
}
