/*
 * Turns half-beat times from onset analysis into an estimate of measure starts, time signature,
 * beat subdivision and average tempo. EstimateMeasureAlignment first groups half-beats into beats
 * and then groups beats into measures, using the same step each time. ComputePhaseWeights spreads
 * each note position over the nearby grid points, and EstimatePhase picks the grouping size and
 * offset whose points collect the most note weight. FilterByPhase then keeps every nth point from
 * that offset. Grid lists must be in ascending time order for the binary search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicScore;
using MusicXMLUtils;
using MusicXMLUtils.Structure;
using Drasaren.MeterTracker;
using UnityEngine;

namespace Privaren.Analysis
{
    /// <summary>
    /// Static utility functions for converting between exercise score and estimated chords/notes.
    /// </summary>
    public static class ConversionsToExercise
    {
        /// <summary>
        /// <para>Estimates the measure phase and count subdivision from analysis of song tempo and chord estimates.</para>
        /// <para>Measure count subdivision is assumed to be either 4, 3, or 6.</para>
        /// </summary>
        public static AudioAlignedMeasures EstimateMeasureAlignment(Onsets.Result result, IList<TimeSpan> notePositions)
        {
            List<TimeSpan> halfBeatPositions = ExtractHalfBeatPositions(result);
            // Beats group either 2 or 3 half-beats. The 0.5 weight means a 3-grouping wins only
            // when its best score is about twice that of the 2-grouping.
            int[] beatPhaseCounts = new int[2] { 2, 3 };
            float[] beatPhaseWeights = new float[2] { 1f, 0.5f };
            PhaseEstimate beatPhase = EstimatePhase(beatPhaseCounts, halfBeatPositions, notePositions, beatPhaseWeights);
            List<TimeSpan> beatPositions = halfBeatPositions.FilterByPhase(beatPhase).ToList();
            int[] measurePhaseCounts = new int[3] { 4, 3, 6 };
            float[] measurePhaseWeights = new float[3] { 1f, 0.95f, 0.85f };
            PhaseEstimate measurePhase = EstimatePhase(measurePhaseCounts, beatPositions, notePositions, measurePhaseWeights);
            List<TimeSpan> measureStartPositions = beatPositions.FilterByPhase(measurePhase).ToList();
            // Tempo counts beat intervals over the span from the first beat to the last, so 9
            // beats from 0 s to 4 s give 60 * 8 / 4 = 120 BPM. This needs at least two beats at
            // different times.
            double averageTempoBpm = 60.0 * (double)(beatPositions.Count() - 1) / (beatPositions.Last() - beatPositions.First()).TotalSeconds;
            return new AudioAlignedMeasures(measureStartPositions, new TimeSignature(measurePhase.PhaseCount, 4), beatPhase.PhaseCount, averageTempoBpm);
        }

        /// <summary>
        /// Filter function with phase/modulus skip logic.
        /// </summary>
        private static IEnumerable<T> FilterByPhase<T>(this IEnumerable<T> source, int phase, int phaseCount)
        {
            if (phaseCount < 1)
            {
                throw new ArgumentException("phaseCount needs to be >= 1, got " + phaseCount);
            }
            // Skips phase items and then keeps every phaseCount-th item, so phase 1 with count 3
            // over indices 0 to 7 keeps 1, 4 and 7.
            return source.Skip(phase).Where((_, index) => index % phaseCount == 0);
        }

        /// <summary>
        /// Overload for <see cref="FilterByPhase{T}(IEnumerable{T},int,int)" />;
        /// </summary>
        private static IEnumerable<T> FilterByPhase<T>(this IEnumerable<T> source, PhaseEstimate phaseEstimate)
        {
            return source.FilterByPhase(phaseEstimate.Phase, phaseEstimate.PhaseCount);
        }

        private static List<float> ComputePhaseWeights(List<TimeSpan> measureStartPhasePositions, IEnumerable<TimeSpan> notePositions, int phaseCount)
        {
            float[] positionWeights = new float[measureStartPhasePositions.Count];
            foreach (TimeSpan position in notePositions)
            {
                // When there is no exact match, BinarySearch returns the complement of the index
                // of the next later grid point. So ~index is the point after the note, and the
                // point before it is at nextIndex - 1.
                int index = measureStartPhasePositions.BinarySearch(position);
                if (index < 0)
                {
                    int nextIndex = ~index;
                    int previousIndex = nextIndex - 1;
                    // Notes before the first grid point or after the last one fall in no interval
                    // and add nothing. Inside an interval the note's fraction goes to the next
                    // point and the remainder to the previous one: a fraction of 0.25 adds 0.25 to
                    // the next point and 0.75 to the previous.
                    if (previousIndex >= 0 && nextIndex < measureStartPhasePositions.Count)
                    {
                        TimeRange timeRange = TimeRange.FromStartAndEnd(measureStartPhasePositions[previousIndex], measureStartPhasePositions[nextIndex]);
                        float fraction = (float)timeRange.PositionToFractionOfRange(position);
                        positionWeights[nextIndex] += fraction;
                        positionWeights[previousIndex] += 1f - fraction;
                    }
                }
                else
                {
                    positionWeights[index]++;
                }
            }
            // Each phase scores the mean weight of its grid points. Average throws on an empty
            // sequence, so the grid needs at least phaseCount points.
            return Enumerable.Range(0, phaseCount).Select((int phase) => positionWeights.FilterByPhase(phase, phaseCount).Average()).ToList();
        }

        private static PhaseEstimate EstimatePhase(IList<int> phaseCounts, List<TimeSpan> positions, IEnumerable<TimeSpan> notePositions, IList<float> weights = null)
        {
            List<List<float>> source = phaseCounts.Select((int phaseCount) => ComputePhaseWeights(positions, notePositions, phaseCount)).ToList();
            List<float> bestScores = source.Select(Enumerable.Max).ToList();
            // Weights, when given, scale each count's best phase score and need one entry per
            // count. Take counts 4, 3 and 6 with best averages 0.8, 0.9 and 0.85: weights 1, 0.95
            // and 0.85 give 0.8, 0.855 and 0.7225. Count 3 wins, and its best-scoring phase
            // becomes the offset.
            if (weights != null)
            {
                for (int i = 0; i < bestScores.Count; i++)
                {
                    bestScores[i] *= weights[i];
                }
            }
            int bestIndex = bestScores.MaxElementIndex();
            int phaseCount = phaseCounts[bestIndex];
            int phase = source[bestIndex].MaxElementIndex();
            return new PhaseEstimate(phase, phaseCount);
        }

        private static List<TimeSpan> ExtractHalfBeatPositions(Onsets.Result result)
        {
            MeterTracker meterTracker = new MeterTracker(result.SampleRate);
            // The tracker returns half-beat times in seconds, which become TimeSpans so they can
            // be compared with note positions.
            float[] source = meterTracker.ExtractStabilizedHalfBeatTimes(null, result, null, 2f, 3f, 3f, false);
            return (from seconds in source
                    select TimeSpan.FromSeconds(seconds)).ToList();
        }

        /// <summary>
        /// Estimate of measure start positions, time signature and tempo.
        /// </summary>
        public class AudioAlignedMeasures
        {
            /// <summary>
            /// Estimated audio position when each measure starts.
            /// </summary>
            public readonly List<TimeSpan> MeasureStartPositions;

            /// <summary>
            /// Estimated time signature, with a fixed denominator of 4.
            /// </summary>
            public readonly TimeSignature TimeSignature;

            /// <summary>
            /// Estimated number of half-beats per beat – 2 or 3.
            /// </summary>
            public readonly int BeatSubdivision;

            /// <summary>
            /// Estimated average tempo in beats per minute,
            /// based on the count of estimated beat positions
            /// and duration between the first and last of them.
            /// </summary>
            public readonly double AverageTempoBpm;

            public AudioAlignedMeasures(List<TimeSpan> measureStartPositions, TimeSignature timeSignature, int beatSubdivision, double averageTempoBpm)
            {
                MeasureStartPositions = measureStartPositions;
                TimeSignature = timeSignature;
                BeatSubdivision = beatSubdivision;
                AverageTempoBpm = averageTempoBpm;
            }
        }

        /// <summary>
        /// A grid grouping that keeps every PhaseCount-th position, starting at index Phase.
        /// </summary>
        private struct PhaseEstimate
        {
            public readonly int Phase;

            public readonly int PhaseCount;

            public PhaseEstimate(int phase, int phaseCount)
            {
                Phase = phase;
                PhaseCount = phaseCount;
            }
        }
    }
}
