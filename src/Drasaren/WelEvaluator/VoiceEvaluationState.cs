/*
 * Holds the latest backtracked pitch curve as four parallel arrays, one slot per backtracking
 * frame, plus an optional target pitch. The accessor properties all read the slot chosen by one
 * static index shared by every instance. BuildIndex therefore moves all states at once and should
 * run before the accessors are read. CloneTo copies the per-instance data into an existing target
 * without allocating.
 */
using System;
using UnityEngine;

namespace Drasaren.WelEvaluator
{
    public class VoiceEvaluationState : IAllocationFreeCloneable<VoiceEvaluationState>
    {
        public float[] latestPitchCurvePointsMidi;
        public float[] latestPitchCurvePointsActivity;
        public float[] latestPitchCurvePointsSalience;
        public float[] latestPitchCurvePointsIntonationError;

        public float AccurateMidiValue
        {
            get { return latestPitchCurvePointsMidi[currentIndex]; }
        }

        public float ActivityLevel
        {
            get { return latestPitchCurvePointsActivity[currentIndex]; }
        }

        public float SalienceLevel
        {
            get { return latestPitchCurvePointsSalience[currentIndex]; }
        }

        public float? targetMidi;

        public VoiceEvaluationState()
        {
            latestPitchCurvePointsMidi = new float[PitchTracker.numBacktrackingFrames];
            latestPitchCurvePointsActivity = new float[PitchTracker.numBacktrackingFrames];
            latestPitchCurvePointsSalience = new float[PitchTracker.numBacktrackingFrames];
            latestPitchCurvePointsIntonationError = new float[PitchTracker.numBacktrackingFrames];
        }

        public void CloneTo(VoiceEvaluationState target)
        {
            // The count is taken from the two midi arrays only and then used for all four arrays.
            var min = Math.Min(latestPitchCurvePointsMidi.Length, target.latestPitchCurvePointsMidi.Length);
            Array.Copy(latestPitchCurvePointsMidi, target.latestPitchCurvePointsMidi, min);
            Array.Copy(latestPitchCurvePointsActivity, target.latestPitchCurvePointsActivity, min);
            Array.Copy(latestPitchCurvePointsSalience, target.latestPitchCurvePointsSalience, min);
            Array.Copy(latestPitchCurvePointsIntonationError, target.latestPitchCurvePointsIntonationError, min);
            target.targetMidi = targetMidi;
        }

        /// <summary>
        /// Shared by all instances and not copied by CloneTo; it stays 0 until BuildIndex is
        /// called.
        /// </summary>
        private static int currentIndex = 0;
        public static void BuildIndex(float? delaySeconds = null)
        {
            // Without a delay the slot is 4; otherwise it is 9 minus the delay rounded to whole
            // frame hops, floored at 0, so a delay of three hops picks slot 6 and anything over
            // nine hops picks slot 0.
            var delayInFrames = !delaySeconds.HasValue
                ? 4
                : Math.Max(0, PitchTracker.numBacktrackingFrames - 1 - Convert.ToInt32(delaySeconds / VoiceEvaluator.FrameHopSeconds));
            currentIndex = delayInFrames;
        }

        public bool IsInvalid()
        {
            // A negative delay can push the index past the last slot, which this reports for the
            // midi, activity and salience arrays.
            return currentIndex >= latestPitchCurvePointsMidi.Length
                   || currentIndex >= latestPitchCurvePointsActivity.Length
                   || currentIndex >= latestPitchCurvePointsSalience.Length;
        }
    }

}
