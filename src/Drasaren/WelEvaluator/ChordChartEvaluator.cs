using System;

namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// Evaluation of chords in strumming and chord-chart regions (see ScoreRegionEvaluationData).
    /// </summary>
    internal static class ChordChartEvaluator
    {
        /// <summary>
        /// What a strumming region needs from the evaluator: scoring the chroma played against a
        /// chord's chroma, and finishing an event (its result told to the evaluator's listeners).
        /// </summary>
        internal class StrummingAreaHelper
        {
            private readonly WelEvaluator evaluator;
            private readonly EvaluationMode mode;

            /// <summary>The event the evaluation has reached (the one after the last one finished in place).</summary>
            public int CurrentPosition { get; private set; }

            public StrummingAreaHelper(WelEvaluator evaluator, EvaluationMode mode)
            {
                this.evaluator = evaluator;
                this.mode = mode;
            }

            /// <summary>
            /// How well the played chroma matches the chord's, 0 to 100: the cosine of the two
            /// vectors; 0 when either is silent.
            /// </summary>
            public float ComputeChordScore(float[] playedChroma, float[] targetChroma)
            {
                double dot = 0, playedNorm = 0, targetNorm = 0;
                int count = Math.Min(playedChroma.Length, targetChroma.Length);
                for (int i = 0; i < count; i++)
                {
                    dot += playedChroma[i] * targetChroma[i];
                    playedNorm += playedChroma[i] * playedChroma[i];
                    targetNorm += targetChroma[i] * targetChroma[i];
                }
                if (playedNorm <= 0 || targetNorm <= 0)
                    return 0f;
                return (float)(100.0 * dot / Math.Sqrt(playedNorm * targetNorm));
            }

            public void FinishEvaluationAndQueueEventEvaluated(EvaluatorEvent ev, int indexInMusic, bool success, bool updateCurrentPos)
            {
                ev.resultPercent = success ? 100f : 0f;
                ev.MatchesChord = success;
                ev.exEventRejectReason = success ? ExEventRejectReason.none : ExEventRejectReason.tonality;
                ev.reasonCode = (byte)ev.exEventRejectReason;
                ev.status = ExEventEvaluationStatus.evaluated;
                if (updateCurrentPos)
                    CurrentPosition = indexInMusic + 1;
                evaluator.PublishEvaluated(indexInMusic, mode);
            }
        }
    }
}
