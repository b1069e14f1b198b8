/*
 * Estimates how hard an exercise is to play as a single number. Both other entry points feed the
 * IList overload. That overload rejects instruments other than lead or rhythm guitar, bass and
 * piano, and trims the events to an optional time window. It returns 0 when fewer than three
 * events remain. Otherwise it walks the range in order with a reused current-event object and a
 * previous-event object, and feature extractors fill one row per event of a per-instrument
 * LinearDifficultyEstimationModel. That model then reduces the weighted rows to a root-mean-square
 * score capped at 15.
 */
using System;
using System.Collections.Generic;
using MusicScore;
using UnityEngine;
using Drasaren.VectorToolsAPI;

namespace Drasaren.WelEvaluator
{
    public static class ExerciseDifficulty
    {
        public static float GetExerciseDifficulty(Score score,
                                                  Instrument instrument,
                                                  int exerciseTempoBpm,
                                                  AlignmentMetaData alignment)
        {
            var exerciseEvents = 
                ExerciseLoader.ScoreToExerciseEvents(new ExerciseLoader.Args(score, alignment, exerciseTempoBpm,
                                                                             instrument, StrummingDisplayMode.Normal), false);
            // The loaded exercise goes to the ExerciseData overload with no time window, so every
            // event is analysed.
            return GetExerciseDifficulty(exerciseEvents);
        }


        public static float GetExerciseDifficulty(ExerciseData exercise,
                                                  float? minSecPlayed = null, float? maxSecPlayed = null)
        {
            if (!IsDifficultyImplemented(exercise.Instrument)) {
                throw new NotImplementedException("Difficulty estimation is not implemented for " +
                                                  exercise.Instrument);
            }
            var orchestra = exercise.ReadOnlyEvents;
            return GetExerciseDifficulty(orchestra, exercise.Instrument, exercise.TuningNotes,
                                         minSecPlayed, maxSecPlayed);
        }



        public static float GetExerciseDifficulty(IList<ExerciseEvent> orchestra,
                                                  Instrument instrument,
                                                  sbyte[] tuningNotes,
                                                  float? minSecPlayed = null, float? maxSecPlayed = null)
        {
            if (!IsDifficultyImplemented(instrument))
            {
                throw new NotImplementedException("Difficulty estimation is not implemented for " + instrument);
            }
            int nEvents = orchestra.Count;
            int minEventIdx = 0;
            int maxEventIdx = nEvents - 1;
            // The initial values above are overwritten through these out parameters. The returned
            // range is inclusive and may be empty or inverted.
            DifficultyUtils.GetAnalysisRegionBoundaries(orchestra, nEvents, minSecPlayed, maxSecPlayed,
                                                        out minEventIdx, out maxEventIdx);

            // if there are not enough notes in the exercise, return no difficulty
            if(maxEventIdx-minEventIdx+1 < 3) {
                // This also catches an inverted range where minEventIdx exceeds maxEventIdx, whose
                // count is zero or negative.
                return 0f;
            }

            // The three fretted instruments share one model builder. The instrument still selects
            // the weight set inside the model and decides whether bend smoothing runs.
            switch (instrument) {
                case Instrument.LeadGuitar:
                case Instrument.RhythmGuitar:
                case Instrument.Bass:
                    {
                        var gLDEM = computeGuitarModel(orchestra, instrument, minEventIdx, maxEventIdx);
                        float gDiffEst = LinearDifficultyEstimationModel.computeDifficultyEstimateForWholeSong(gLDEM);
                        return gDiffEst;
                    }
                case Instrument.Piano:
                    {
                        var pLDEM = computePianoModel(orchestra, tuningNotes, minEventIdx, maxEventIdx);
                        var pDiffEst = LinearDifficultyEstimationModel.computeDifficultyEstimateForWholeSong(pLDEM);
                        return pDiffEst;
                    }
                default:
                    Debug.LogError("Cannot produce difficulty estimate: Unsupported instrument.");
                    return 0f;

            }
        }

        // function to produce a LinearDifficultyEstimationModel object from a list of ExerciseEvent objects 
        private static LinearDifficultyEstimationModel computePianoModel(IList<ExerciseEvent> orchestra, sbyte[] tuningNotes, int minEventIdx, int maxEventIdx)
        {
            // The matrix has a row for every event of the song, so rows are indexed by eventId
            // directly. Rows outside the analysis region stay zero and the final estimate does not
            // read them.
            var nEvents = orchestra.Count;
            var pLDEM = new LinearDifficultyEstimationModel(Instrument.Piano, nEvents, minEventIdx, maxEventIdx);

            // One Melody is shared across the whole loop and accumulates the highest pitches of
            // accepted events for the melodic novelty feature.
            var melody = new Melody(nEvents);
            PianoScoreEvent prevEvent = new PianoScoreEvent();
            PianoScoreEvent currEvent = new PianoScoreEvent();

            for (int eventId = minEventIdx; eventId <= maxEventIdx; eventId++) {
                currEvent.eventId = eventId;
                currEvent.currPitches = orchestra[eventId].GetActiveMIDIArray(tuningNotes);
                currEvent.currOnset = orchestra[eventId].Onset.ToSeconds();
                computeFeaturesForPianoEvent(currEvent, prevEvent, melody, pLDEM);
                // update previous note to be updated current one
                prevEvent.currPitches = currEvent.currPitches;
                // Fields are copied one by one because currEvent is reused. Arrays are copied by
                // reference, and currEvent.currPitches is reassigned from GetActiveMIDIArray on
                // the next pass. An event with no active notes still becomes the previous event,
                // carrying whatever hand splits currEvent last held.
                prevEvent.currPitchesLH = currEvent.currPitchesLH;
                prevEvent.currPitchesRH = currEvent.currPitchesRH;
                prevEvent.currOnset = currEvent.currOnset;
            }

            return pLDEM;
        }

        // function to produce a LinearDifficultyEstimationModel object from a list of ExerciseEvent objects 
        private static LinearDifficultyEstimationModel computeGuitarModel(IList<ExerciseEvent> orchestra, Instrument instrument, int minEventIdx, int maxEventIdx)
        {
            var nEvents = orchestra.Count;
            // The instrument is passed on so the model picks the lead, rhythm or bass weight set.
            // The matrix again spans the whole song, with only the region rows filled.
            var gLDEM = new LinearDifficultyEstimationModel(instrument, nEvents, minEventIdx, maxEventIdx);

            GuitarScoreEvent prevEvent = new GuitarScoreEvent();
            GuitarScoreEvent currEvent = new GuitarScoreEvent();

            // currEvent is reused for every event, so any of its state that GetExerciseEventData
            // does not refill carries over between events.
            for (int eventId = minEventIdx; eventId <= maxEventIdx; eventId++) {
                currEvent.eventId = eventId;
                currEvent.GetExerciseEventData(orchestra[eventId]);
                computeFeaturesForGuitarEvent(orchestra, currEvent, prevEvent, gLDEM);

                // noteShapeTransitionDifficulty and IoiAndTrackLengthWeighting read the onset and
                // the two fret values from prevEvent. Both frets are kept because the next event
                // chooses between them by the previous event's pressed-string count.
                prevEvent.currOnset = currEvent.currOnset;

                prevEvent.monoEventFret = currEvent.monoEventFret;
                prevEvent.chordLowestPressedFret = currEvent.chordLowestPressedFret;
            }

            // in case the instrument is lead guitar, apply bend smoothing
            if (instrument == Instrument.LeadGuitar) {
                // Runs after the loop because it needs every event's bend value.
                // IoiAndTrackLengthWeighting has already scaled those values, so the smoothing
                // averages weighted values.
                GuitarDifficultyFeatureExtractor.BendDifficultySmoothing(gLDEM);
            }

            return gLDEM;
        }


        private static void computeFeaturesForPianoEvent(PianoScoreEvent currE, PianoScoreEvent prevE, Melody melody, LinearDifficultyEstimationModel LDEM)
        {
            // if no active notes, return 
            if (currE.currPitches.Length == 0) return;

            // sort notes by pitch
            Array.Sort(currE.currPitches);

            // perform hands mapping if it not known
            PianoScoreEvent.ScoreEvent2HandsMapper(currE);

            LDEM.songFeatureMatrix[currE.eventId, 0] = 1f; // every ExerciseEvent corresponds to 1 chord change

            // Reaching here means at least one active pitch, which the Max() in
            // EstimateMelodicNoveltyDifficulty requires. Events without pitches keep an all-zero
            // row.
            PianoDifficultyFeatureExtractor.ComputeGlobalEventFeatures(currE, LDEM);
            PianoDifficultyFeatureExtractor.EstimateEventFingeringDifficulty(currE, LDEM);
            PianoDifficultyFeatureExtractor.EstimateEventTransitionDifficulty(currE, prevE, LDEM);
            InstrumentAgnosticDifficultyFeatureExtractor.EstimateMelodicNoveltyDifficulty(currE, melody, LDEM);
            // Must run last: it multiplies every column of this event's row by the timing weight,
            // so any feature written after it would escape the weighting.
            InstrumentAgnosticDifficultyFeatureExtractor.IoiAndTrackLengthWeighting(currE, prevE, LDEM);
        }

        private static void computeFeaturesForGuitarEvent(IList<ExerciseEvent> orchestra, GuitarScoreEvent currE, GuitarScoreEvent prevE, LinearDifficultyEstimationModel LDEM)
        {
            LDEM.songFeatureMatrix[currE.eventId, 0] = 1f; // every ExerciseEvent corresponds to 1 chord change
                                                           // compute difficulty features
            GuitarDifficultyFeatureExtractor.EstimateBendDifficulty(currE, LDEM);
            GuitarDifficultyFeatureExtractor.EstimateMonophonicDifficultyFeats(currE, prevE, orchestra, LDEM);
            GuitarDifficultyFeatureExtractor.EstimateHomophonicDifficultyFeats(currE, prevE, orchestra, LDEM);
            // Last for the same reason as in the piano path: it rescales the whole row written
            // above.
            InstrumentAgnosticDifficultyFeatureExtractor.IoiAndTrackLengthWeighting(currE, prevE, LDEM);
        }

        private static bool IsDifficultyImplemented(Instrument instrument)
        {
            // These four instruments match the cases handled by the switch in
            // GetExerciseDifficulty.
            return (instrument == Instrument.LeadGuitar
                        || instrument == Instrument.RhythmGuitar
                        || instrument == Instrument.Bass
                        || instrument == Instrument.Piano);
        }
    }
}
