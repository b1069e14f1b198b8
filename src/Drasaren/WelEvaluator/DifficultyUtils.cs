/*
 * Static helpers for the difficulty estimators, with no shared state. One turns an optional
 * playing-time window into an inclusive range of event indices. The others reshape or summarize
 * integer pitch arrays: slices, successive differences, pitch classes and occurrence counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Drasaren.WelEvaluator
{
    public class DifficultyUtils
    {
        /// <summary>
        /// Narrows [0, nExerciseEvents-1] from both ends by onset. Each index stops at the far end
        /// at most, but the two can cross and leave an empty range. Example with onsets 0,1,2,3,4
        /// s, min 1.5 and max 3: min skips 0 and 1 and stops at 2. Max skips 4, and also 3 when
        /// sqrtEpsilon is positive, so it stops at 2. An onset equal to minSecPlayed stays in; one
        /// equal to maxSecPlayed drops out.
        /// </summary>
        public static void GetAnalysisRegionBoundaries(IList <ExerciseEvent> orchestra, int nExerciseEvents, float? minSecPlayed, float? maxSecPlayed,
                                                        out int minEventIdx, out int maxEventIdx)
        {
            minEventIdx = 0;
            maxEventIdx = nExerciseEvents - 1;

            if(minSecPlayed != null) {
                while (minEventIdx < nExerciseEvents - 1) {
                    var eventStartSec = ((float?)orchestra[minEventIdx].Onset.ToSeconds());
                    if (eventStartSec != null && eventStartSec < minSecPlayed - MathConstants.sqrtEpsilon) {
                        minEventIdx++;
                    } else { break; }
                }
            }

            if (maxSecPlayed != null) {
                while (maxEventIdx > 0) {
                    var eventStartSec = ((float?) orchestra[maxEventIdx].Onset.ToSeconds());
                    if (eventStartSec != null && eventStartSec > maxSecPlayed - MathConstants.sqrtEpsilon) {
                        maxEventIdx--;
                    }
                    else {break;}
                }
            }

        }

        public static int[] GetPitchClasses(int[] midiPitches)
        {
            var pitchClasses = new int[midiPitches.Length];   
            for (int i=0; i<midiPitches.Length; i++) {
                // Maps a non-negative pitch to 1..12 rather than 0..11: 60 gives 1 and 71 gives
                // 12.
                pitchClasses[i] = (int)((midiPitches[i] % 12) + 1);
            }
            return pitchClasses;
        }


        public static int[] Slice(int[] seq, int indexFrom, int indexTo)
        {
            if (indexFrom > indexTo) {
                throw new ArgumentOutOfRangeException("indexFrom is bigger than indexTo!");
            }

            // indexTo is inclusive, so Slice([5,6,7,8], 1, 2) gives [6,7].
            uint length = (uint)(indexTo - indexFrom + 1);
            int[] slice = new int[length];
            Array.Copy(seq, indexFrom, slice, 0, length);

            return slice;
        }

        public static int[] Diff(int[] source)
        {
            // Each result is the next element minus the current one, so [60,64,62] gives [4,-2]. A
            // single-element input yields an empty array.
            int[] diff = new int[source.Length-1];
            if (source.Length >= 3) {
                diff = source.ZipWith(source.Skip(1), (a, b) => (int)(b - a)).ToArray();
            } else if (source.Length==2) {
                diff[0] = source[1] - source[0];
            }
            return diff;
        }


        /**
        * This method calculates the distinct elements of an array and the number of times they occur in it.
        * @param[in]    source  input array with pitch values
        * @param[out]   counts  number of distinct elements or equivalently the number of time they appear        
        */
        public static void CountDuplicatesInSequence(int[] source, out int[] counts)
        {
            var tally = new Dictionary<int, int>();

            foreach (int element in source) {
                int count;
                tally.TryGetValue(element, out count);
                count++;
                tally[element] = count;
            }

            // counts has one entry per distinct value, in the dictionary's enumeration order, and
            // its entries sum to source.Length. An empty source gives an empty array.
            counts = new int[tally.Count];
            int i = 0;
            foreach (KeyValuePair<int, int> line in tally) {
                counts[i] = line.Value;
                i++;
            }
        }
    }
}
