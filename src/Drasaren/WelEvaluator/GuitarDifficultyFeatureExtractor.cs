/*
 * Fills guitar and bass feature columns of one event's model row. Column 7 counts bends.
 * Monophonic events set column 2 (fret), column 1 (new three-note sequence) and column 3 (fret
 * jump). Homophonic events set column 4 (pressed strings), column 5 (new chord shape) and column 6
 * (lowest-fret jump). Novelty features remember what was seen through indicator arrays on the
 * event object, indexed by a fingering code folded with a modulo. After all events,
 * BendDifficultySmoothing replaces the region's bend column with its root-mean-square.
 */
using System;
using System.Collections.Generic;
using Drasaren.VectorToolsAPI;

namespace Drasaren.WelEvaluator
{
    public class GuitarDifficultyFeatureExtractor
    {
        public static void EstimateBendDifficulty(GuitarScoreEvent currE, LinearDifficultyEstimationModel LDEM)
        {
            // pitchDrift is nullable; when it is null the bend column is left untouched.
            var pitchDrift = currE.pitchDrift;
            if (pitchDrift == null) {
                // when everything is okay this should not happen.
                return;
            } else {
                int bendsInThisEvent = 0;
                // Counts strings whose drift is a bend with positive extent. Two such strings give
                // log(3) ≈ 1.099, and none gives 0.
                for (int pitchedString = 0; pitchedString < currE.StringCount; pitchedString++) {
                    if (pitchDrift.Value[pitchedString].Type.IsBend()) {
                        // bends release are not taken into consideration in the feature
                        if (pitchDrift.Value[pitchedString].MidiExtent > 0) {
                            bendsInThisEvent++;
                        }
                    }
                }
                // compute feature as lograithm of the number of bends in a chord event
                var bendDiff = (float)Math.Log((1+bendsInThisEvent));
                // update linear model
                LDEM.songFeatureMatrix[currE.eventId, 7] = bendDiff;
            }
        }


        public static void BendDifficultySmoothing(LinearDifficultyEstimationModel LDEM)
        {
            // Every region row gets the root-mean-square of the region's bend values: 0, 1.099 and
            // 0 give sqrt(1.207 / 3) ≈ 0.634 for all three rows.
            var resRange = LDEM.analysisRegion;
            var bDiff = 0f;
            for (int i = resRange.firstEventIdx; i <= resRange.lastEventIdx; i++) {
                float eventBendDifficulty = LDEM.songFeatureMatrix[i, 7];
                bDiff += eventBendDifficulty * eventBendDifficulty;
            }
            bDiff = bDiff / (resRange.lastEventIdx - resRange.firstEventIdx + 1);
            bDiff = (float)Math.Sqrt(bDiff);
            for (int i = resRange.firstEventIdx; i <= resRange.lastEventIdx; i++) {
                LDEM.songFeatureMatrix[i, 7] = bDiff;
            }
        }

        public static void EstimateHomophonicDifficultyFeats(GuitarScoreEvent currEvent, GuitarScoreEvent prevEvent,
                                                             IList<ExerciseEvent> orchestra, LinearDifficultyEstimationModel LDEM)
        {
            if (!currEvent.eventIsHomophonic) {
                return;
            }

            // ‘chipify’ event frets, if not already done 
            GuitarScoreEvent.ComputeDerivedChordEventAttributes(currEvent, prevEvent);
                
            // Column 4 takes the pressed-string count directly. The call above runs first so the
            // attributes it derives are in place for this line and the calls below.
            LDEM.songFeatureMatrix[currEvent.eventId, 4] = currEvent.chordPressedStringCount;
            multiStringDifficulty(currEvent, LDEM);
            noteShapeTransitionDifficulty(orchestra, currEvent, prevEvent, LDEM);
        }

        public static void EstimateMonophonicDifficultyFeats(GuitarScoreEvent currEvent, GuitarScoreEvent prevEvent,
                                                             IList<ExerciseEvent> orchestra, LinearDifficultyEstimationModel LDEM)
        {
            if (!currEvent.eventIsMonophonic) {
                return;
            }

            singleStringDifficulty(currEvent, LDEM);
            uniqueSequenceDifficulty(orchestra, currEvent, LDEM);
            noteShapeTransitionDifficulty(orchestra, currEvent, prevEvent, LDEM);
        }

        private static void multiStringDifficulty(GuitarScoreEvent currEvent, LinearDifficultyEstimationModel LDEM)
        {
            // Column 5 is set only the first time an index is seen on an event with at least three
            // pitched strings. Chips that leave the same remainder share one slot, so with 64
            // slots chips 2 and 66 count as one shape.
            int chipIdx = currEvent.fingeringConfigurationChip % currEvent.uniqueChordIndicators.Length;
            if (currEvent.numPitchedStrings >= 3 &&
                currEvent.uniqueChordIndicators[chipIdx] == false) {
                currEvent.uniqueChordIndicators[chipIdx] = true;
                LDEM.songFeatureMatrix[currEvent.eventId, 5] = 1f;
            }
        }

        private static void singleStringDifficulty(GuitarScoreEvent currEvent, LinearDifficultyEstimationModel LDEM)
        {
            // The raw fret number is the feature, so higher positions weigh more before timing
            // weighting: fret 7 gives 7.
            float fretDiff = currEvent.monoEventFret;              // sets the difficulty to the concrete fret
            LDEM.songFeatureMatrix[currEvent.eventId, 2] = fretDiff;
        }

        private static void uniqueSequenceDifficulty(IList<ExerciseEvent> orchestra, GuitarScoreEvent currEvent, LinearDifficultyEstimationModel LDEM)
        {
            int eventId = currEvent.eventId;
            // eventId indexes the whole song, so the two preceding events can lie before the
            // analysis region. Both must be single-string events.
            if (eventId >= 2 &&
                orchestra[eventId - 1].GetPitchedStringCount() == 1 &&
                orchestra[eventId - 2].GetPitchedStringCount() == 1) {
                int currChip = GuitarScoreEvent.Frets2chip(orchestra[eventId]);
                int prev1Chip = GuitarScoreEvent.Frets2chip(orchestra[eventId - 1]);
                int prev2Chip = GuitarScoreEvent.Frets2chip(orchestra[eventId - 2]);

                // Weights 1, 2 and 3 make the code depend on note order: chips 5, 4, 3 give 5 + 8
                // + 9 = 22, which is index 6 with 16 slots. A negative remainder is folded back to
                // its magnitude.
                var combinedChipIndicator = (currChip + 2 * prev1Chip + 3 * prev2Chip) % currEvent.uniqueNoteSequenceIndicators.Length;

                if (combinedChipIndicator < 0) {
                    combinedChipIndicator = -combinedChipIndicator;
                }

                // Column 1 marks only the first occurrence of each index; repeats of the same
                // phrase leave it zero.
                if (currEvent.uniqueNoteSequenceIndicators[combinedChipIndicator] == false) {
                    currEvent.uniqueNoteSequenceIndicators[combinedChipIndicator] = true;
                    LDEM.songFeatureMatrix[currEvent.eventId, 1] = 1f; 
                }
            }
        }

        private static void noteShapeTransitionDifficulty(IList<ExerciseEvent> orchestra, GuitarScoreEvent currEvent,
                                                               GuitarScoreEvent prevEvent, LinearDifficultyEstimationModel LDEM)
        {
            int eventId = currEvent.eventId;
            // The first region event has no usable predecessor, so its own fret serves as the
            // jump. Later events compare against the fret kind that matches the previous event's
            // pressed-string count.
            int firstEventId = LDEM.analysisRegion.firstEventIdx;
            if (currEvent.eventIsMonophonic) {
                sbyte currFret = currEvent.monoEventFret;
                sbyte prevMonoFret = prevEvent.monoEventFret;
                sbyte prevChordLowestFret = prevEvent.chordLowestPressedFret;
                // The string count comes from the previous orchestra event, while the frets come
                // from prevEvent, which the loop copied from that same event.
                int prevPressedStringCount = (eventId == firstEventId) ? 0 : orchestra[eventId - 1].GetPitchedStringCount();

                if (eventId == firstEventId) {
                    LDEM.songFeatureMatrix[eventId, 3] = currFret;
                }
                else if (prevPressedStringCount == 1 && currFret > 0 && prevMonoFret > 0) {
                    LDEM.songFeatureMatrix[eventId, 3] = Math.Abs(currFret - prevMonoFret);
                }
                else if (prevPressedStringCount > 1 && currFret > 0 && prevChordLowestFret > 0) {
                    LDEM.songFeatureMatrix[eventId, 3] = Math.Abs(currFret - prevChordLowestFret);
                }
            }
            else if (currEvent.eventIsHomophonic) {
                sbyte currChordLowestFret = currEvent.chordLowestPressedFret;
                sbyte prevMonoFret = prevEvent.monoEventFret;
                sbyte prevChordLowestFret = prevEvent.chordLowestPressedFret;
                int prevPressedStringCount = (eventId == firstEventId) ? 0 : orchestra[eventId - 1].GetPitchedStringCount();

                if (eventId == firstEventId) {
                    LDEM.songFeatureMatrix[eventId, 6] = currChordLowestFret;
                }
                else if (prevPressedStringCount >= 2 && currChordLowestFret > 0 && prevChordLowestFret > 0) {
                    LDEM.songFeatureMatrix[eventId, 6] = Math.Abs(currChordLowestFret - prevChordLowestFret);
                }
                else if (prevPressedStringCount == 1 && currChordLowestFret > 0 && prevMonoFret > 0) {
                    LDEM.songFeatureMatrix[eventId, 6] = Math.Abs(currChordLowestFret - prevMonoFret);
                }
            }
        }
    }
}
