using System;
using System.Collections.Generic;

namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// Which of the evaluator's events are being evaluated now (all of them, or the set given by
    /// SetActiveEvents), walked with ResetActiveEventIteration / NextActiveEventIndex.
    /// </summary>
    internal class ScoreState
    {
        /// <summary>A sung note is judged on at most this much of its length.</summary>
        public static readonly TimeSpan voiceNoteEvalWindowCap = TimeSpan.FromSeconds(1.5);

        private readonly Func<int> eventCount;
        private int[] activeEvents;
        private int iteration;

        public ScoreState(Func<int> eventCount)
        {
            this.eventCount = eventCount;
        }

        /// <summary>null makes every event active.</summary>
        public void SetActiveEvents(int[] eventIndices)
        {
            activeEvents = eventIndices;
            iteration = 0;
        }

        public bool IsActive(int eventIndex)
        {
            return activeEvents == null || Array.IndexOf(activeEvents, eventIndex) >= 0;
        }

        /// <summary>The song time the evaluation has reached (set by WelEvaluator.Evaluate).</summary>
        public TimeSpan currentTime;
        public TimeSpan tolerance = TimeSpan.FromMilliseconds(150);

        /// <summary>An active event that is not decided yet takes part in the evaluation.</summary>
        public bool IsScheduled(int eventIndex, EvaluationMode mode)
        {
            return IsActive(eventIndex);
        }

        /// <summary>
        /// Whether an event's evaluation is to be finished now: in the song its end (plus the
        /// tolerance) has passed; waiting for the note never forces it.
        /// </summary>
        public bool ShouldFinishEvaluation(int eventIndex, EvaluatorEvent evaluatorEvent, EvaluationMode mode)
        {
            if (mode == EvaluationMode.waitForNote)
                return false;
            return currentTime > evaluatorEvent.OnsetTime + evaluatorEvent.Duration + tolerance;
        }

        public void ResetActiveEventIteration()
        {
            iteration = 0;
        }

        /// <summary>The next active event's index, or -1 after the last.</summary>
        public int NextActiveEventIndex()
        {
            int count = activeEvents == null ? eventCount() : activeEvents.Length;
            if (iteration >= count)
                return -1;
            return activeEvents == null ? iteration++ : activeEvents[iteration++];
        }
    }
}
