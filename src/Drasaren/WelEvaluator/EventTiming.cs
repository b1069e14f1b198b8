/*
 * Carries only the timing half of an event result, so timing can be broadcast without the success
 * and wrong-note fields. It is built either directly from evaluator data or by copying an
 * EventSuccessAndTiming.
 */
using System;
using UnityEngine;

namespace Drasaren.WelEvaluator
{
    /*
     * \brief this is used for broadcasting timing information about
     * an ExerciseEvent only.
     */
    public struct EventTiming
    {
        internal readonly int evaluatorEventIndex;

        /// <summary>The index of the evaluated event among the evaluator's events.</summary>
        public int EventId => evaluatorEventIndex;

        public readonly ExerciseEvent Event;

        public readonly TimeSpan? TimingOffset;

        public readonly TimeSpan? AcceptedDuration;

        public readonly EvaluationMode EvaluationMode;

        public readonly bool TimingFeedbackAlreadyGiven;

        internal EventTiming(
            int indexOfEvaluatorEvent,
            EvaluatorEvent eventEvaluatorData,
            EvaluationMode evaluationMode)
        {
            Event = eventEvaluatorData.Event;
            evaluatorEventIndex = indexOfEvaluatorEvent;
            EvaluationMode = evaluationMode;
            TimingFeedbackAlreadyGiven = 
                eventEvaluatorData.timingFeedbackAlreadyGiven;

            AcceptedDuration = eventEvaluatorData.swipeDuration;

            // Uses the cheat flag owned by EventSuccessAndTiming, so both result types report a
            // zero offset under cheat mode.
            if (EventSuccessAndTiming.CheatModeEnabled)
            {
                TimingOffset = TimeSpan.Zero;
            }
            else
            {
                TimingOffset = eventEvaluatorData.TimeOffset;
            }
        }

        /**
         * \brief useful if you want to limit timing event broadcasts.
         */
        public EventTiming(EventSuccessAndTiming unified)
        {
            // Copies fields that are already resolved, so any cheat-mode zero offset was applied
            // when the source was built.
            Event = unified.Event;
            evaluatorEventIndex = unified.evaluatorEventIndex;
            TimingOffset = unified.TimingOffset;
            AcceptedDuration = unified.AcceptedDuration;
            EvaluationMode = unified.EvaluationMode;
            TimingFeedbackAlreadyGiven = unified.TimingFeedbackAlreadyGiven;
        }
    }
}
