/*
 * Holds the evaluation state of one expression: its type and pitch extent, a score result, and
 * working fields for sample states, timing hints and bend milestone tracking. The constructor
 * calls Reset, which puts every mutable field back to its starting value. SetEvaluationResult
 * stores a score and reject reason and marks evaluation as done. Until then, GetEvaluationResult
 * returns null.
 */
using Eval = Drasaren.WelEvaluator;

namespace Drasaren.WelEvaluator {
    internal class ExpressionEvaluation {
        /// <summary>
        /// Score and reject reason are readonly, so a stored result can only be replaced as a
        /// whole.
        /// </summary>
        public struct EvaluationResult {
            public readonly float score;
            public readonly ExpressionRejectReason rejectReason;

            public EvaluationResult(float score, ExpressionRejectReason rejectReason) {
                this.score = score;
                this.rejectReason = rejectReason;
            }
        }

        public readonly ExpressionType type;
        public readonly float extentMIDI;

        internal bool evaluationWasDone = false;
        /// <summary>
        /// Meaningful only while evaluationWasDone is true; before that it holds the placeholder
        /// score -1 with reject reason none.
        /// </summary>
        private EvaluationResult result;

        internal sbyte attackingSampleState = 0;
        internal sbyte releasingSampleState = 0;
        internal float quarterTimePositionMinHint = -1f;

        /// <summary>Milestones of the bend (start, goal, release goal) the played pitch reached.</summary>
        internal int numAcceptedMilestones = 0;
        /// <summary>The pitch (MIDI) last measured on the bend.</summary>
        internal float latestMeasuredPitchMIDI = -1f;
        /// <summary>The pitch (MIDI) where the played bend ended.</summary>
        internal float finalPitchMidi = -1f;
        /// <summary>Milestones the bend has (its anchors), and how many of them the played pitch has passed in order.</summary>
        internal int singleNoteUnambiguousExpressionDurationInFrames = 0;
        internal int singleNoteAnchorPositionAlignedWithExpressionBeginningInMs = 0;

        public ExpressionEvaluation(ExpressionType type = ExpressionType.none, float extentMIDI = 0f) {
            this.type = type;
            this.extentMIDI = extentMIDI;
            Reset();
        }

        /// <summary>
        /// Returning null tells callers the expression has not been evaluated, which a real score
        /// cannot signal; a stored score of 0 comes back as 0, not null.
        /// </summary>
        internal EvaluationResult? GetEvaluationResult() {
            if (evaluationWasDone)
                return result;
            return null;
        }

        /// <summary>
        /// Any mutable field added to this class needs resetting here too, or a reused evaluation
        /// would carry state from the previous one.
        /// </summary>
        internal void Reset() {
            this.evaluationWasDone = false;
            this.result = new EvaluationResult(-1f, ExpressionRejectReason.none);
            this.attackingSampleState = 0;
            this.releasingSampleState = 0;
            this.quarterTimePositionMinHint = -1f;
            this.numAcceptedMilestones = 0;
            this.latestMeasuredPitchMIDI = -1f;
            this.finalPitchMidi = -1f;
            this.singleNoteUnambiguousExpressionDurationInFrames = 0;
            this.singleNoteAnchorPositionAlignedWithExpressionBeginningInMs = 0;
        }

        /// <summary>
        /// A second call overwrites the earlier result.
        /// </summary>
        internal void SetEvaluationResult(float score, ExpressionRejectReason rejectReason) {
            this.result = new EvaluationResult(score, rejectReason);
            this.evaluationWasDone = true;
        }
    }


}
