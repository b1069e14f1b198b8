using System;

namespace Drasaren.WelEvaluator
{
    using UnityEngine;
   
    /*
     * \brief this class provides a safe copy of the mutable event
     * level data used during the most recent evaluation. Useful
     * for morphing the individual events in the editor as user
     * slides the muting/etc. offsets - the feedback will be essentially
     * what displayed in this class retrospectively. Trick is to allocate
     * one buffer for every type of an event instead of one for every event.
     */
    public class BendEvaluationState : IAllocationFreeCloneable<BendEvaluationState>
    {
        private static int maxEvalBufferLength = 0;

        /// <summary>
        /// The buffer is sized from the largest event length registered so far. Instances created
        /// earlier stay shorter.
        /// </summary>
        public BendEvaluationState()
        {
            PitchCurveMidi = new float[maxEvalBufferLength];
        }

        /// <summary>
        /// Only ever grows, so every buffer created afterwards fits the longest event seen.
        /// </summary>
        internal static void UpdateMaxEvalBufferLength(int eventLength)
        {
            maxEvalBufferLength = Math.Max(maxEvalBufferLength, eventLength);
        }

        public ExerciseEvent Event
        {
            get;
            private set;
        }

        /// <summary>The evaluator's index of the event (as ExerciseEventAt takes it).</summary>
        public int EventId { get; private set; }

        public float[] PitchCurveMidi
        {
            get;
            private set;
        }

        internal TimeSpan PitchCurveDuration
        {
            get
            {
                return pitchCurveDuration;
            }
            private set
            {
                pitchCurveDuration = value;
            }
        }
        private TimeSpan pitchCurveDuration;

        internal TimeSpan PitchBufferDelta
        {
            get
            {
                return pitchBufferDelta;
            }
            private set
            {
                pitchBufferDelta = value;
            }
        }

        private TimeSpan pitchBufferDelta;

        public float LatestMeasuredPitchMIDI
        {
            get;
            private set;
        }

        public int AcceptedMilestones
        {
            get;
            private set;
        }

        public bool Evaluated
        {
            get;
            private set;
        }

        /*
         * \brief how many elements are valid in the curve.
         */
        public int CurveLengthAtSpeed(float playbackSpeed)
        {
            // Playback at half speed doubles the time, capped by the bend evaluation window. For
            // example, 0.5 s at speed 0.5 gives 1.0 s; with a 10 ms delta, that is 100 elements.
            float eventTime = TimeExtensions.ToSeconds(PitchCurveDuration);
            float limitedEvalTime = Mathf.Min(
                eventTime / playbackSpeed,
                TimeExtensions.ToSeconds(EvaluationSettings.singleNoteBendEvalWindow));

            return Mathf.CeilToInt(limitedEvalTime / 
                TimeExtensions.ToSeconds(PitchBufferDelta));
        }

        internal void SetInfo(
            int eventId,
            ExerciseEvent referenceEvent,
            TimeSpan pitchCurveDuration,
            TimeSpan pitchBufferDelta)
        {
            EventId = eventId;
            Event = referenceEvent;
            PitchCurveDuration = pitchCurveDuration;
            PitchBufferDelta = pitchBufferDelta;
        }

        internal void UpdateAfterEvaluation(ExpressionEvaluation evalResult)
        {
            AcceptedMilestones = evalResult.numAcceptedMilestones;
            LatestMeasuredPitchMIDI = evalResult.latestMeasuredPitchMIDI;
            Evaluated = evalResult.evaluationWasDone;
        }

        public void CloneTo(BendEvaluationState target)
        {
            target.Event = Event; 
            target.EventId = EventId;
            target.PitchCurveDuration = PitchCurveDuration;
            target.PitchBufferDelta = PitchBufferDelta;
            target.LatestMeasuredPitchMIDI = LatestMeasuredPitchMIDI;
            target.AcceptedMilestones = AcceptedMilestones;
            target.Evaluated = Evaluated;
            // The target is reallocated only on a size mismatch, so repeated clones of the same
            // size reuse its buffer.
            if (target.PitchCurveMidi.Length != maxEvalBufferLength)
            {
                target.PitchCurveMidi = new float[maxEvalBufferLength];
            }

            // target buffer may still not be right size, but just in case
            // let's read all the data we can
            int min = Math.Min(PitchCurveMidi.Length, maxEvalBufferLength);
            Array.Copy(PitchCurveMidi, target.PitchCurveMidi, min);
        }
    }
}
