/*
 * Copies chord symbols onto repeated chord shapes by walking the measures in order and, within
 * each measure, the groups of two or more notes. A group with a harmony event records its frets
 * and harmony. A later group with no harmony but the same fret array gets a new event carrying the
 * recorded harmony, placed at its first note's staff and onset tick. The record carries across
 * measure boundaries.
 */
using System.Collections.Generic;
using System.Linq;
using MusicScore;

public static class HarmonyEventFiller
{
    public static void FillRepeatedChordHarmonies(List<Measure> measures)
    {
        sbyte[] lastFrets = null;
        Harmony lastHarmony = null;

        foreach (Measure measure in measures)
        {
            FillMeasure(measure, ref lastFrets, ref lastHarmony);
        }
    }

    private static void FillMeasure(Measure measure, ref sbyte[] lastFrets, ref Harmony lastHarmony)
    {
        List<List<MeasureTickable>> eventGroups = Utilities.GetNoteAndHarmonyEventGroups(measure);

        foreach (List<MeasureTickable> eventGroup in eventGroups)
        {
            List<Note> notes = eventGroup.OfType<Note>().ToList();

            // Single-note groups are skipped and leave the record unchanged.
            if (notes.Count > 1)
            {
                HarmonyEvent harmonyEvent = eventGroup.OfType<HarmonyEvent>().FirstOrDefault();

                if (harmonyEvent != null)
                {
                    lastFrets = Utilities.GetFrets(notes);
                    lastHarmony = harmonyEvent.Item;
                }
                else if (lastFrets != null)
                {
                    if (Utilities.GetFrets(notes).SequenceEqual(lastFrets))
                    {
                        HarmonyEvent newHarmonyEvent = new HarmonyEvent(lastHarmony, notes.First().Staff, notes.First().OnsetTick);
                        measure.AddHarmony(newHarmonyEvent);
                    }
                }
            }
        }
    }
}
