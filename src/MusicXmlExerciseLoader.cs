/*
 * Turns a range of rolled-out measures of one score part into evaluator exercise events and a
 * beat-by-beat tempo track. ScoreToEvaluatorEvents reads the tuning and staff hands, wraps each
 * group of notes sharing an onset into a harmony event, and runs it through a preprocessing
 * pipeline. It then collects the events and their note groups in EventData, which
 * LoadMusicXmlScoreToEvaluator hands to a WelEvaluator. CreateTempoTrack separately lists the
 * audio time of every beat, padded with four count-in and four trailing measures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EventPreprocessing;
using Drasaren.WelEvaluator;
using PhoneGuitarTab.Tablature.GuitarPro;
using static MusicScore.Utilities;

public static class MusicXmlExerciseLoader
{
    /// <summary>
    /// Default open-string note used for all six strings when the part defines no open-string
    /// notes.
    /// </summary>
    private const sbyte OpenStringNote = 36;

    public static TempoTrack CreateTempoTrack(IList<MusicScore.IMusicMeasure> measures, MusicScoreTimeGrid timeGrid)
    {
        List<TimeSpan> beatTimes = new List<TimeSpan>();
        List<int> measureStartIndices = new List<int>();
        // AddBeatTimes fills both lists; each entry of measureStartIndices is the index in
        // beatTimes of that measure's first beat.
        AddBeatTimes(measures, timeGrid, beatTimes, measureStartIndices);
        return new TempoTrack(beatTimes, measureStartIndices);
    }

    public static List<List<MusicScore.Note>> LoadMusicXmlScoreToEvaluator(WelEvaluator evaluator,
                                                                           MusicScore.Score score,
                                                                           MusicScoreTimeGrid timeGrid, int partIndex,
                                                                           int firstMeasureId, int lastMeasureId,
                                                                           int? staff = null,
                                                                           List<ExerciseAnnotation> annotations = null)
    {
        EventData eventData = ScoreToEvaluatorEvents(score, timeGrid, partIndex, firstMeasureId, lastMeasureId,
                                                     evaluator.SelectedInstrument, staff, annotations);
        // The tuning is passed to the evaluator first, then every event is loaded in measure and
        // onset order.
        evaluator.SetOpenStringMidiNotes(eventData.TuningNotes);
        foreach (ExerciseEventBase item in eventData.Events)
        {
            evaluator.LoadExercise(item.ToExerciseEvent());
        }

        // The returned groups line up by index with the loaded events.
        return eventData.NoteGroups;
    }

    public static EventData ScoreToEvaluatorEvents(MusicScore.Score score, MusicScoreTimeGrid timeGrid, int partIndex,
                                                   int firstMeasureId, int lastMeasureId,
                                                   Instrument instrument, int? staff = null,
                                                   List<ExerciseAnnotation> annotations = null)
    {
        MusicScore.Part part = score.Parts[partIndex];
        IReadOnlyList<MusicScore.Measure> measures = part.Measures;

        MusicScore.Utilities.CalculateMeasureTickableTimesInSeconds(part, firstMeasureId, lastMeasureId, timeGrid);
        sbyte[] tuningNotes = part.GetOpenStringNotes();
        List<int> handsForStavesBasedOnClefs =
            MusicScore.Utilities.DetermineHandsForStavesBasedOnClefs(measures[0].ClefsAtMeasureStart);
        // A part counts as fretted when its staff details define open-string notes. The clef-based
        // hands come from the first measure only and matter only for the non-fretted context,
        // which is built once and shared by every measure.
        bool frettedInstrument = part.StaffDetails.OpenStringMidiNotes != null;
        // @formatter:off
        StandardHarmonyMusicScoreExerciseEvent.NonFrettedContext ctx = frettedInstrument 
                                      ? null 
                                      : new StandardHarmonyMusicScoreExerciseEvent.NonFrettedContext(tuningNotes, handsForStavesBasedOnClefs);
        
        // The pipeline and its steps are created once for all measures, so the fingering
        // transform's memory of the previous single note is not cleared between measures.
        PreprocessorPipeline preprocessor = new PreprocessorPipeline(new NoteEventPreprocessor[]
        {
            new LimitChordsToFourFingersTransform(frettedInstrument), 
            new OTeXRNf(instrument), 
        });
        // @formatter:on

        List<List<MusicScore.Note>> noteGroups = new List<List<MusicScore.Note>>();
        List<ExerciseEventBase> list = new List<ExerciseEventBase>();
        for (int i = firstMeasureId; i <= lastMeasureId; i++)
        {
            // Rolled-out measures that map to a negative score measure id are skipped without
            // adding events.
            int scoreMeasureId = timeGrid.GetScoreMeasureIdForRolloutMeasureId(i);
            if (scoreMeasureId < 0)
            {
                continue;
            }

            MusicScore.Measure measure = measures[scoreMeasureId];
            List<MusicScore.Note> notes = measure.GetNotes();
            if (staff != null)
            {
                // When a staff is given, only that staff's notes are grouped, so notes on other
                // staves never form events.
                notes = MusicScore.Utilities.SelectBelongingToStaff(notes, staff.Value);
            }

            List<List<MusicScore.Note>> source = MusicScore.Utilities.GroupWithSameOnsetTicks(notes);
            var chordsInMeasure = measure.GetElements<MusicScore.HarmonyEvent>();
            // Fretted events get a context rebuilt for each measure from that measure's harmony
            // events, while non-fretted events use the shared ctx.
            StandardHarmonyMusicScoreExerciseEvent.FrettedContext ctx2 = new StandardHarmonyMusicScoreExerciseEvent.FrettedContext(chordsInMeasure);
            IEnumerable<StandardHarmonyMusicScoreExerciseEvent> enumerable = source.Select(noteGroup => ctx != null
                                                                            ? new StandardHarmonyMusicScoreExerciseEvent(noteGroup, ctx)
                                                                            : new StandardHarmonyMusicScoreExerciseEvent(noteGroup, ctx2));

            IEnumerable<ExerciseEventBase> source2 =
                enumerable.SelectMany(preprocessor.Process).Concat(preprocessor.Flush());
            foreach (StandardHarmonyMusicScoreExerciseEvent c in source2)
            {
                // Annotations are gathered even from events that are then dropped for having no
                // notes.
                if (annotations != null && c.Annotations != null)
                {
                    annotations.AddRange(c.Annotations);
                }

                if (c.Notes.Count > 0)
                {
                    list.Add(c);
                    // The note group holds the event's notes followed by its tied notes.
                    noteGroups.Add(c.Notes.Concat(c.TiedNotes).ToList());
                }
            }
        }

        return new EventData(tuningNotes, noteGroups, list);
    }

    /// <summary>
    /// Returns the open string notes of a part for six strings. Without open string notes every string gets the
    /// default note. Otherwise the capo is added to the defined notes and strings without a note are set inactive.
    /// </summary>
    /// <param name="part">the part to read</param>
    private static sbyte[] GetOpenStringNotes(this MusicScore.Part part)
    {
        int numStrings = 6;
        sbyte[] notes = Enumerable.Repeat(OpenStringNote, numStrings).ToArray();

        // With open-string notes defined, each of the six strings takes its note plus the capo,
        // and strings beyond the defined count become Inactive. For example, notes {64, 59} with
        // capo "2" give {66, 61, -1, -1, -1, -1}.
        if (part.StaffDetails.OpenStringMidiNotes != null)
        {
            int capo;
            // An empty or unparsable capo leaves capo at 0.
            int.TryParse(part.StaffDetails.Capo, out capo);
            for (int stringIdx = 0; stringIdx < notes.Length; stringIdx++)
            {
                notes[stringIdx] = stringIdx < part.StaffDetails.OpenStringMidiNotes.Count
                                      ? (sbyte) (part.StaffDetails.OpenStringMidiNotes[stringIdx] + capo)
                                      : (sbyte) Frets.Inactive;
            }
        }

        return notes;
    }

    private static void AddBeatTimes(IList<MusicScore.IMusicMeasure> measures, MusicScoreTimeGrid timeGrid,
                                     List<TimeSpan> beatTimes, List<int> measureStartIndices)
    {
        int num = timeGrid.RolledOutMeasureIds.Length;
        // Beat length in quarter notes and beats per measure default to 4/4 until a measure with a
        // score id is reached.
        double num2 = 1.0;
        int num3 = 4;
        // Starting at -4 adds four count-in measures that read index 0's signature, so
        // RolledOutMeasureIds must not be empty.
        for (int i = -4; i < num; i++)
        {
            int num4 = ((i < 0) ? 0 : i);
            int num5 = timeGrid.RolledOutMeasureIds[num4];
            if (num5 >= 0)
            {
                // For example, 6/8 gives a beat of 0.5 quarter notes and six beats. Rolled-out
                // measures with a negative score id keep the previous signature.
                num2 = 4.0 / measures[num5].GetTimeSignatureDenominator();
                num3 = measures[num5].GetTimeSignatureNumerator();
            }

            measureStartIndices.Add(beatTimes.Count);
            for (int j = 0; j < num3; j++)
            {
                TimeSpan audioTimeForMusicScoreTime = timeGrid.GetAudioTimeForMusicScoreTime(i, j * num2);
                beatTimes.Add(audioTimeForMusicScoreTime);
            }
        }

        // The four trailing measures after the end reuse the last signature seen.
        for (int k = num; k < num + 4; k++)
        {
            measureStartIndices.Add(beatTimes.Count);
            for (int l = 0; l < num3; l++)
            {
                TimeSpan audioTimeForMusicScoreTime2 = timeGrid.GetAudioTimeForMusicScoreTime(k, l * num2);
                beatTimes.Add(audioTimeForMusicScoreTime2);
            }
        }
    }

    /// <summary>
    /// Result of ScoreToEvaluatorEvents: six tuning notes, plus events and note groups that share
    /// indices.
    /// </summary>
    public class EventData
    {
        public readonly List<List<MusicScore.Note>> NoteGroups;
        public readonly sbyte[] TuningNotes;
        internal readonly List<ExerciseEventBase> Events;

        internal EventData(sbyte[] tuningNotes, List<List<MusicScore.Note>> noteGroups, List<ExerciseEventBase> events)
        {
            TuningNotes = tuningNotes;
            NoteGroups = noteGroups;
            Events = events;
        }
    }
}
