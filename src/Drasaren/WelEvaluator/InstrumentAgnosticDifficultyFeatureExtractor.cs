/*
 * Supplies two instrument-independent features. One is a timing weight that rescales an event's
 * whole row by song length and the gap since the previous event. The other is a melodic novelty
 * score that stores accepted events' highest pitches in a Melody and measures how little the
 * recent melody repeats.
 */
using System;
using System.Linq;
using UnityEngine;
using Drasaren.VectorToolsAPI;

namespace Drasaren.WelEvaluator
{
    public class InstrumentAgnosticDifficultyFeatureExtractor
    {
 
        public static void IoiAndTrackLengthWeighting(ScoreEvent currEvent, ScoreEvent prevEvent,
                                                       LinearDifficultyEstimationModel LDEM)
        {
            int nFeats = LDEM.featureWeights.Length;
            int nEvents = LDEM.numEventsInSong;
            float inter_t;
            // eventId 0 is the song's first event. A region starting later measures its first gap
            // from prevEvent's stored onset.
            if (currEvent.eventId == 0) {
                inter_t = 2f;     // beginning of song, so assign high weight
            } else {
                inter_t = currEvent.currOnset - prevEvent.currOnset;
            }
            inter_t = Mathf.Min(inter_t, 2);  // make sure weight does not increase above 2

            // Longer songs and shorter gaps weigh more. With 99 events, ln(100) ≈ 4.605, so a 0.5
            // s gap gives 4.605 / 1.35 ≈ 3.41 and a gap of 2 s or more gives 4.605 / 2.85 ≈ 1.62.
            var tweight = Mathf.Log(nEvents + 1f) / (0.85f + inter_t);
            for (int i = 0; i < nFeats; i++) {
                LDEM.songFeatureMatrix[currEvent.eventId, i] *= tweight;
            }
        }

        public static void EstimateMelodicNoveltyDifficulty(ScoreEvent currEvent, Melody melodyTrack, LinearDifficultyEstimationModel LDEM)
        {
            int higherCurrPitch = currEvent.currPitches.Max();
            int[] prevPitches = getPrevMelPitches(melodyTrack,melodyTrack.currMelEventId);
            bool highExoticPitch = isMelPitchExotic(higherCurrPitch,prevPitches);
            // Accepted only if the highest pitch is above 48 and within the range isMelPitchExotic
            // allows; otherwise column 5 and the melody stay untouched.
            bool overallExoticEvent = isEventExotic(higherCurrPitch,highExoticPitch);
            float melNovelty = 0f;

            if (overallExoticEvent) {
                melodyTrack.pitches[melodyTrack.currMelEventId] = higherCurrPitch;
                melodyTrack.onsets[melodyTrack.currMelEventId] = currEvent.currOnset;
                melodyTrack.nMatIds[melodyTrack.currMelEventId] = currEvent.eventId;
                var weightedDist = computeWeightedDifficultyDistances(melodyTrack,15);
                var nodups = computeWeightedDifficultyDistances(melodyTrack,3);

                // Geometric mean of the two ratios: 0.8 over 15 entries and 1 over 3 give
                // sqrt(0.8) ≈ 0.894. The first melody entry scores 0.
                melNovelty = (float)Math.Sqrt(weightedDist * nodups);
                LDEM.songFeatureMatrix[currEvent.eventId, 5] = melNovelty;

                melodyTrack.currMelEventId++;
            }
        }

        //method to compute the melodic distinctness index of an event given the melodic history of the score
        private static float computeWeightedDifficultyDistances(Melody melodyTrack, int windowsz)
        {
            int[] subMelPitch = getMelHistory(melodyTrack, melodyTrack.currMelEventId, windowsz);
            float RepMeasure = 0;

            if (melodyTrack.currMelEventId == 0) {
                return RepMeasure;
            }

            int[] numDupPitches;
            DifficultyUtils.CountDuplicatesInSequence(subMelPitch, out numDupPitches);
            // Distinct values over window length, so [60, 62, 60] gives 2 / 3 ≈ 0.667 and 1 means
            // no repetition.
            RepMeasure = (float)numDupPitches.Length / numDupPitches.Sum();
            return RepMeasure;
        }

        private static bool isMelPitchExotic(int eventPitch, int[] prevPitches)
        {
            bool isExotic;
            float lowLimit, highLimit;
            // With more than three earlier pitches the range is the mean ± 3 standard deviations,
            // so mean 62 and deviation 2 give 56 to 68. Otherwise any pitch from 0 to 120 passes.
            // Returns true when the pitch is inside the range.
            if (prevPitches.Length > 3) {
                lowLimit = VectorAPI.average(prevPitches) - 3 * VectorAPI.standardDeviation(prevPitches);
                highLimit = VectorAPI.average(prevPitches) + 3 * VectorAPI.standardDeviation(prevPitches);
            }
            else {
                lowLimit = 0;
                highLimit = 120;
            }

            isExotic = (eventPitch >= lowLimit) && (eventPitch <= highLimit);
            return isExotic;
        }


        private static bool isEventExotic(int eventPitch, bool isExotic)
        {
            bool isOverallExotic = ((eventPitch > 48) && isExotic);
            return isOverallExotic;
        }

        private static int[] getMelHistory(Melody melodyTrack, int currentId, int wsz)
        {
            // Inclusive window ending at currentId, holding up to wsz entries including the pitch
            // just stored: currentId 20 and wsz 3 take indices 18 to 20.
            var startPitch = Math.Max(0, currentId - wsz + 1);
            var endPitch = Math.Min(currentId, melodyTrack.pitches.Length);
            var mWindow = DifficultyUtils.Slice(melodyTrack.pitches, startPitch, endPitch);
            return mWindow;
        }

        private static int[] getPrevMelPitches(Melody melodyTrack, int currentId)
        {
            // Takes up to ten entries before currentId, so 15 takes 5 to 14. For currentId 0 or 1
            // the slice is just index 0, too short for the statistical range.
            var startPitch = Math.Max(0, currentId - 10);
            var endPitch = 0;
            if (currentId > 1) {
                endPitch = currentId - 1;
            }
            endPitch = Math.Min(endPitch, melodyTrack.pitches.Length);
            var mWindow = DifficultyUtils.Slice(melodyTrack.pitches, startPitch, endPitch);
            return mWindow;
        }
    }
}
