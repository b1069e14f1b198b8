/*
 * Converts one Guitar Pro track, over a range of rollout measures, into evaluator events and hands
 * them to an evaluator. ScoreToEvaluatorEvents maps each rollout measure to a score measure
 * through the time grid. It passes every beat of that measure, in order, as a GpBeatEvent through
 * one shared preprocessor pipeline, and flushes the pipeline at the end.
 * LoadGuitarProTrackToEvaluator sets the track tuning on the evaluator, loads each event with its
 * name cleared, and then makes one closing evaluator call. The result bundles the tuning notes,
 * the output events and the Guitar Pro beats behind them.
 */
using System.Collections.Generic;
using System.Linq;
using EventPreprocessing;
using Drasaren.WelEvaluator;
using PhoneGuitarTab.Tablature.GuitarPro;
using static MusicScore.Utilities;


public static class GuitarProExerciseLoader
{
    /// <summary>
    /// The returned beats come only from pipeline output that is still a GpBeatEvent, so they need
    /// not match the measure's input beats one to one.
    /// </summary>
    public static List<Beat> LoadGuitarProTrackToEvaluator(WelEvaluator evaluator, GpFile gpFile,
                                                           MusicScoreTimeGrid timeGrid, int trackIndex, int firstMeasureId,
                                                           int lastMeasureId, StrummingDisplayMode strummingDisplayMode,
                                                           List<ExerciseAnnotation> annotations = null)
    {
        EventData eventData = ScoreToEvaluatorEvents(gpFile, timeGrid, trackIndex, firstMeasureId, lastMeasureId,
                                                     strummingDisplayMode, annotations);
        // The tuning is set before the loop, so the open string notes are in place before any
        // event is loaded.
        evaluator.SetOpenStringMidiNotes(eventData.TuningNotes);
        foreach (ExerciseEventBase item in eventData.Events)
        {
            // Events of type ChordRegionEvent go to the first evaluator call, all others to the second.
            TypeHelpers.Match<ExerciseEventBase, ChordRegionEvent>(item,
                                                strumEvt => evaluator.LoadChordRegion(strumEvt.WithName(null)),
                                                otherEvt => evaluator.LoadExercise(otherEvt.WithName(null)));
        }

        // Called once after every event has been handed to the evaluator.
        evaluator.ebXfeOf();
        return eventData.GpBeats;
    }

    /// <summary>
    /// firstMeasureId and lastMeasureId are rollout measure ids, and both ends are included.
    /// </summary>
    public static EventData ScoreToEvaluatorEvents(GpFile gpFile, MusicScoreTimeGrid timeGrid, int trackIndex,
                                                   int firstMeasureId, int lastMeasureId,
                                                   StrummingDisplayMode strummingDisplayMode,
                                                   List<ExerciseAnnotation> annotations = null)
    {
        // trackIndex indexes gpFile.Body.Tracks directly, with no range check here.
        Track track = gpFile.Body.Tracks[trackIndex];
        sbyte[] tuningNotes = GuitarProFileTool.GetTuningNotes(track);

        // @formatter:off
        PreprocessorPipeline preprocessor = new PreprocessorPipeline(new NoteEventPreprocessor[]
        {
            new TimingPreprocessor(timeGrid), 
            new AnnotationPreprocessor(annotations), 
            new StrummingDirectionPreprocessor(strummingDisplayMode, tuningNotes), 
            new FullyTiedNotePreprocessor(), 
            new TieDurationPreprocessor(), 
            new DropEmptyEventsPreprocessor(), 
            new BundleConsecutiveEventsWithSameFretsPreprocess(), 
            new GpArpeggioRegionsAssigner(false), 
        });
        // @formatter:on

        List<ExerciseEventBase> events = new List<ExerciseEventBase>();
        for (int rolloutMeasureId = firstMeasureId; rolloutMeasureId <= lastMeasureId; rolloutMeasureId++)
        {
            // A score measure that appears several times in the rollout has its beats read and
            // processed again each time.
            int scoreMeasureId = timeGrid.GetScoreMeasureIdForRolloutMeasureId(rolloutMeasureId);
            // Rollout measures with no score measure are skipped and add no events.
            if (scoreMeasureId < 0)
            {
                continue;
            }

            Measure measure = gpFile.Body.Measures[scoreMeasureId];
            float measureDuration = MusicScore.Utilities.GetMeasureDurationIn4thNoteBeats(measure);
            List<Beat> beats = GuitarProFileTool.GetBeatsFromMeasure(gpFile.Body, trackIndex, scoreMeasureId);
            int count = beats.Count;
            // Position is the beat offset within the measure in quarter notes and restarts at each
            // measure.
            float position = 0f;
            // The detection mode is computed once per measure from all its beats and shared by
            // every beat event in that measure.
            StrummingDirectionLoader.DetectionMode detectionMode = StrummingDirectionLoader.GetDetectionMode(beats);
            for (int i = 0; i < count; i++)
            {
                Beat gpBeat = beats[i];
                // The context carries the rollout measure id, not the score id, together with the
                // running position.
                TimingPreprocessor.Context ctx = new TimingPreprocessor.Context(rolloutMeasureId, position);
                GpBeatEvent beatEvt = new GpBeatEvent(gpBeat, i, ctx, detectionMode);
                // The pipeline is stateful across beats and measures and may return none, one or
                // several events per beat; they are appended in order.
                events.AddRange(preprocessor.Process(beatEvt));
                // The position advances by the beat's own duration in quarter notes.
                position += beatEvt.Duration4thNotes;
                // Wraps the position once it reaches the measure length, e.g. 4.5 in a 4-beat
                // measure becomes 0.5.
                if (position >= measureDuration)
                {
                    position -= measureDuration;
                }
            }
        }

        // Flush releases events the preprocessor still holds after the last measure.
        events.AddRange(preprocessor.Flush());
        // GpBeats holds only the beat events that came out of the pipeline, in output order.
        return new EventData(tuningNotes, Enumerable.Select(Enumerable.OfType<GpBeatEvent>(events), GetGpBeat).ToList(), events);
    }

    /// <summary>
    /// Forwards to GpBeatEvent.GetFretsAndActions; each output array is optional and defaults to
    /// null.
    /// </summary>
    public static void GetFretsAndActions(Beat beat, sbyte[] frets = null, ActionType[] actions = null,
                                          int[] fingers = null, sbyte[] notes = null)
    {
        GpBeatEvent.GetFretsAndActions(beat, frets, actions, fingers, notes);
    }

    private static Beat GetGpBeat(GpBeatEvent beatEvt)
    {
        return beatEvt.GpBeat;
    }

    /// <summary>
    /// Events is internal, so code outside the assembly sees only the beats and the tuning.
    /// </summary>
    public class EventData
    {
        public readonly List<Beat> GpBeats;
        public readonly sbyte[] TuningNotes;
        internal readonly List<ExerciseEventBase> Events;

        internal EventData(sbyte[] tuningNotes, List<Beat> gpBeats, List<ExerciseEventBase> events)
        {
            TuningNotes = tuningNotes;
            GpBeats = gpBeats;
            Events = events;
        }
    }
}
