/*
 * Adds chord symbols to repeated chord shapes that lack them. It walks the measures in order and
 * looks only at groups of simultaneous notes with more than one note. A group that carries a
 * harmony event records its frets and harmony. A later group with the same frets and no event
 * receives a copy of that harmony. The recorded state carries across measures through the ref
 * parameters.
 */
using System.Collections.Generic;
using System.Linq;
using MusicScore;

public static class RepeatedChordHarmonyResolver
{
    public static void AddMissingHarmonies(List<Measure> measures)
    {
        // Chords before the first harmony-bearing chord receive nothing.
        sbyte[] frets = null;
        Harmony item = null;
        foreach (Measure measure in measures)
        {
            ProcessMeasure(measure, ref frets, ref item);
        }
    }

    private static void ProcessMeasure(Measure measure, ref sbyte[] lastFrets, ref Harmony lastHarmony)
    {
        List<List<MeasureTickable>> groups = MusicScore.Utilities.GetNoteAndHarmonyEventGroups(measure);
        foreach (List<MeasureTickable> group in groups)
        {
            List<Note> notes = group.OfType<Note>().ToList<Note>();
            // Single notes neither update the recorded shape nor receive a harmony.
            if (notes.Count > 1)
            {
                HarmonyEvent harmonyEvent = group.OfType<HarmonyEvent>().FirstOrDefault<HarmonyEvent>();
                if (harmonyEvent != null)
                {
                    // Any group that carries a harmony replaces the recorded shape, whatever its
                    // frets.
                    lastFrets = MusicScore.Utilities.GetFrets(notes);
                    lastHarmony = harmonyEvent.Item;
                }
                else if (lastFrets != null && MusicScore.Utilities.GetFrets(notes).SequenceEqual(lastFrets))
                {
                    // The copy goes on the first note's staff at its onset tick. Groups with other
                    // frets leave the record untouched, so a later return to the recorded shape
                    // still matches.
                    HarmonyEvent item = new HarmonyEvent(lastHarmony, notes.First<Note>().Staff, notes.First<Note>().OnsetTick);
                    measure.AddHarmony(item);
                }
            }
        }
    }
}
