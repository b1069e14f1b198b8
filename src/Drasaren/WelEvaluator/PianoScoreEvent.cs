/*
 * Splits an event's pitches into left-hand and right-hand arrays and records the hand and key
 * counts. ScoreEvent2HandsMapper picks a strategy by pitch count. Narrow groups go wholly to one
 * hand by register around MIDI 60, and wide groups are cut at the largest DifficultyUtils.Diff
 * value. A one-element array holding -1 marks an empty hand, which the difficulty extractor reads
 * as no notes.
 */
using System;
using System.Linq;

namespace Drasaren.WelEvaluator
{
    public class PianoScoreEvent : ScoreEvent
    {
        public int currNumHands;
        public int currNumKeys;
        public int[] currPitchesLH;
        public int[] currPitchesRH;

        public PianoScoreEvent()
        {
            currNumHands = 0;
            currNumKeys = 0;
            currPitchesLH = new int[1] {-1};
            currPitchesRH = new int[1] {-1};
        }

        public static void ScoreEvent2HandsMapper(PianoScoreEvent scoreEvent)
        {
            var dynamicRanges = scoreEvent.currPitches;
            var numPitches = scoreEvent.currPitches.Length;
            var splitIdx = 60;
            var maxInOneHandDiffLevel = 13;

            var currNumHands = 1;
            var singleHandedPitches = new int[1] {-1};
            var doubleHandedPitches = new int[1] {-1};

            // With zero pitches no branch runs, so both hands stay {-1}, currNumHands stays 1 and
            // currNumKeys becomes 0.
            if (numPitches == 1)
            {
                currNumHands = 1;
                PitchesAllocationToHands(dynamicRanges, numPitches, splitIdx, out singleHandedPitches, out doubleHandedPitches);
            }

            if (numPitches == 2)
            {
                // split at the index where the interval difficulty is over limit
                var difficultyLevels = DifficultyUtils.Diff(dynamicRanges);
                // Any single value of 13 or more sends the pair to two hands, one pitch each.
                var is2Hands = difficultyLevels.Any(td => td >= maxInOneHandDiffLevel);

                if (is2Hands)
                {
                    // In the case of [5,8] -> [[5],[8]]
                    currNumHands = 2;
                    PitchesAllocationBySplitIdx(dynamicRanges, 0, out singleHandedPitches, out doubleHandedPitches);
                }
                else
                {
                    // In the case of [45,49] -> [45,49], [] 
                    currNumHands = 1;
                    PitchesAllocationToHands(dynamicRanges, numPitches, splitIdx, out singleHandedPitches, out doubleHandedPitches);
                }
            }

            // Example: [48, 55, 64] with steps 7 and 9 sums to 16, which is over 13. The largest
            // step, 9, is at index 1, so the left hand gets [48, 55] and the right hand gets [64].
            if (numPitches > 2 && numPitches <= 5)
            {
                var difficultyLevels = DifficultyUtils.Diff(dynamicRanges);
                var is2Hands = difficultyLevels.Sum() > maxInOneHandDiffLevel;

                if (is2Hands)
                {
                    currNumHands = 2;
                    // find which diff is max
                    var maxDiffIndex = Array.FindIndex(difficultyLevels, td => td == difficultyLevels.Max());
                    // FindIndex returns the first maximum, so ties cut at the lowest such index.
                    PitchesAllocationBySplitIdx(dynamicRanges, maxDiffIndex, out singleHandedPitches, out doubleHandedPitches);
                }
                else
                {
                    currNumHands = 1;
                    PitchesAllocationToHands(dynamicRanges, numPitches, splitIdx, out singleHandedPitches, out doubleHandedPitches);
                }
            }

            // For more than five pitches the pitches are always split into two arrays, so two
            // hands are used.
            if (numPitches > 5)
            {
                currNumHands = 2;
                var difficultyLevels = DifficultyUtils.Diff(dynamicRanges);

                // When every Diff value is equal there is no single widest gap, so the cut is
                // fixed after the third pitch.
                if (IsRepetitiveMaxDataPoints(difficultyLevels))
                {
                    PitchesAllocationBySplitIdx(dynamicRanges, 2, out singleHandedPitches, out doubleHandedPitches);
                }
                else
                {
                    var splitP = Array.FindIndex(difficultyLevels, td => td == difficultyLevels.Max());
                    PitchesAllocationBySplitIdx(dynamicRanges, splitP, out singleHandedPitches, out doubleHandedPitches);
                }
            }

            scoreEvent.currNumHands = currNumHands;
            scoreEvent.currPitchesLH = singleHandedPitches;
            scoreEvent.currPitchesRH = doubleHandedPitches;
            scoreEvent.currNumKeys = numPitches;
        }

        /// <summary>
        /// Returns true when all adjacent entries are equal, and also for arrays of zero or one
        /// element, where the loop never runs.
        /// </summary>
        private static bool IsRepetitiveMaxDataPoints(int[] data)
        {
            var isRep = true;

            for (var j = 0; j < data.Length - 1; j++)
            {
                if (data[j] != data[j + 1])
                {
                    isRep = false;
                }
            }

            return isRep;
        }

        /// <summary>
        /// Sends every pitch to one hand and marks the other hand with {-1}. With several pitches,
        /// the right hand needs strictly more than half, rounded up, at or above splitP. Example:
        /// for [58, 62, 65] only two qualify, which is not above 2, so all three go left.
        /// </summary>
        private static void PitchesAllocationToHands(int[] pitches, int numPitches, int splitP, out int[] singleHandPitches, out int[] doubleHandPitches)
        {
            singleHandPitches = new int[1] {-1};
            doubleHandPitches = new int[1] {-1};
            if (numPitches == 1)
            {
                if (pitches[0] >= splitP)
                {
                    singleHandPitches[0] = -1;
                    // The input array itself becomes the hand's array, so the hand and currPitches
                    // share one array.
                    doubleHandPitches = pitches;
                }
                else
                {
                    singleHandPitches = pitches;
                    doubleHandPitches[0] = -1;
                }
            }

            if (numPitches > 1)
            {
                var handPositions = pitches.Count(td => td >= splitP);
                if (handPositions > Math.Ceiling((double) numPitches / 2))
                {
                    singleHandPitches[0] = -1;
                    doubleHandPitches = pitches;
                }
                else
                {
                    singleHandPitches = pitches;
                    doubleHandPitches[0] = -1;
                }
            }
        }

        /// <summary>
        /// splitP names the last left-hand pitch. A splitP at or past the last index leaves the
        /// right hand an empty array, not the {-1} marker.
        /// </summary>
        private static void PitchesAllocationBySplitIdx(int[] pitches, int splitP, out int[] singleHandPitches, out int[] doubleHandPitches)
        {
            singleHandPitches = pitches.Take(splitP + 1).ToArray();
            doubleHandPitches = pitches.Skip(splitP + 1).ToArray();
        }
    }
}
