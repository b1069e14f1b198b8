/*
 * Reports whether a time lies inside an evaluation loop's range, returning the caller's chosen
 * default when the loop has no range set.
 */
using Evaluation;
using System;
using Privaren.Utilities;

namespace Privaren.Gameplay {
    public static class ExtensionMethods {
        public static bool IsWithinLoopRange(this IEvaluationLoop music, TimeSpan time, bool defaultTrueIfNotIn)
        {
            // With no range, defaultTrueIfNotIn alone decides, so passing true treats every time
            // as inside.
            if (!music.EvaluationLoopRange.HasValue)
                return defaultTrueIfNotIn;

            return music.EvaluationLoopRange.Value.Contains(time);
        }
    }
}
