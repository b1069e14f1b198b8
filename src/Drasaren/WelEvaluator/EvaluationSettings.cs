using System;
using System.Collections.Generic;

namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// The evaluators' time windows, and the early and late tolerance of an event: the evaluator's
    /// tolerance, narrowed to half the gap to the neighbouring event so that two events never claim
    /// the same played note.
    /// </summary>
    internal static class EvaluationSettings
    {
        /// <summary>Window after a note onset over which its salience rise is measured.</summary>
        public static readonly TimeSpan notePointsEvalWindow = TimeSpan.FromMilliseconds(60);
        /// <summary>Window after a percussion onset over which loudness, decay and punch are measured.</summary>
        public static readonly TimeSpan percussionPointsEvalWindow = TimeSpan.FromMilliseconds(80);
        /// <summary>Longest stretch of a bend that is followed.</summary>
        public static readonly TimeSpan singleNoteBendEvalWindow = TimeSpan.FromSeconds(2);

        public static TimeSpan EarlyTolerance(TimeSpan tolerance, IList<EvaluatorEvent> events, int eventIndex)
        {
            if (eventIndex <= 0)
                return tolerance;
            TimeSpan halfGap = TimeSpan.FromTicks((events[eventIndex].OnsetTime - events[eventIndex - 1].OnsetTime).Ticks / 2);
            return halfGap > TimeSpan.Zero && halfGap < tolerance ? halfGap : tolerance;
        }

        public static TimeSpan LateTolerance(TimeSpan tolerance, IList<EvaluatorEvent> events, int eventIndex)
        {
            if (eventIndex + 1 >= events.Count)
                return tolerance;
            TimeSpan halfGap = TimeSpan.FromTicks((events[eventIndex + 1].OnsetTime - events[eventIndex].OnsetTime).Ticks / 2);
            return halfGap > TimeSpan.Zero && halfGap < tolerance ? halfGap : tolerance;
        }
    }
}
