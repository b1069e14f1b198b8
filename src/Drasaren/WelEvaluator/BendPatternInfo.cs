/*
 * Builds the ordered bend phases for one expression type, with each phase's minimum duration in
 * pack numbers, which phases are evaluation milestones, and which moves between phases are
 * allowed. The first constructor picks a fixed phase list per expression type and allows only
 * staying in a state or stepping to the next one. The copying constructor expands an existing
 * pattern so that each state lasts exactly one pack. It keeps each state's allowed entries and
 * places its milestone on its final copy. The last two methods count milestones and find the state
 * index of a given milestone.
 */
using UnityEngine;

namespace Drasaren.WelEvaluator
{
    internal class BendPatternInfo
    {
        /**
         * Describes the total number of states (not only evaluation milestones) that need to be passed for
         * this pattern.
         */
        public int stateCount;

        /**
         * Describes the length of the entire pattern, expressed in ShortTime pack numbers.
         */
        public int totalDuration;

        /**
         * The bend state types that need to follow for this pattern, excluding the eventual bend goal tail.
         */
        public BendPhase[] bendStates;

        /**
         * The minimal durations that need to be spent in the states corresponding to bendStates, in pack numbers.
         */
        public int[] stateMinDurations;

        /**
         * The permitted state transitions when processing the bends described by this pattern.
         */
        public bool[,] transitionMatrix;

        /**
         * Indicates what state of an "original" bend expression (before copying in the new properties constructor)
         * each state in the current bend pattern was created from.
         */
        public int[] stateIndexBeforeCopying;

        /**
         * Indicates which states within the pattern can be looked at as evaluation milestones.
         */
        public bool[] bendStateIsEvaluationMilestone;

        /**
         * Indicates the total number of states before the bend goal tail, if present.
         */
        public int numStatesBeforeCopyingWithoutTail;

        public BendPatternInfo(ExpressionType newExpressionType, BendEvaluationMode bendEvaluationMode)
        {
            // An unknown mode is only logged and construction continues; the mode has no other
            // effect on the pattern built here.
            if (bendEvaluationMode != BendEvaluationMode.performingExercise && bendEvaluationMode != BendEvaluationMode.bendTrainer)
            {
                Debug.LogError("Unknown bendEvaluationMode " + bendEvaluationMode);
            }

            // Each case sets bendStates and stateMinDurations to equal lengths, with one minimum
            // duration per phase.
            switch (newExpressionType)
            {
                case ExpressionType.bend:
                case ExpressionType.bendHold:
                    bendStates = new[] {
                        BendPhase.bendStart,
                        BendPhase.upTransition,
                        BendPhase.bendGoal,
                        BendPhase.bendGoalTail
                    };
                    // Only bend and bendHold end in bendGoalTail, so for them
                    // numStatesInPatternWithoutTail returns 3 and totalDuration is 1+2+1+1 = 5.
                    stateMinDurations = new[] { 1, 2, 1, 1 };
                    break;

                case ExpressionType.bendRelease:
                case ExpressionType.bendHoldRelease:
                    bendStates = new[] {
                        BendPhase.bendStart,
                        BendPhase.upTransition,
                        BendPhase.bendGoal,
                        BendPhase.downTransition,
                        BendPhase.releaseGoal
                    };
                    // Total duration here is 1+2+2+1+2 = 8 packs.
                    stateMinDurations = new[] { 1, 2, 2, 1, 2 };
                    break;

                case ExpressionType.preBendRelease:
                case ExpressionType.preBendHoldRelease:
                case ExpressionType.preBend:
                    bendStates = new[] {
                        BendPhase.preBendStart,
                        BendPhase.downTransition,
                        BendPhase.releaseGoal
                    };
                    // Every pre-bend variant shares this three-phase list, totalling 2+1+4 = 7
                    // packs.
                    stateMinDurations = new[] { 2, 1, 4 };
                    break;
                case ExpressionType.bendReleaseBendRelease:
                    bendStates = new[] {
                        BendPhase.bendStart,
                        BendPhase.upTransition,
                        BendPhase.bendGoal,
                        BendPhase.downTransition,
                        BendPhase.releaseGoal,
                        BendPhase.upTransition,
                        BendPhase.bendGoal,
                        BendPhase.downTransition,
                        BendPhase.releaseGoal
                    };
                    stateMinDurations = new[] { 1, 2, 2, 1, 2, 2, 2, 1, 2 };
                    break;
                default:
                    Debug.LogError("Undefined expression type. Crashing soon.");
                    break;
            }
            // Milestone flags come from the phase type alone; in the bend pattern, bendStart and
            // bendGoal are milestones, while upTransition and bendGoalTail are not.
            bendStateIsEvaluationMilestone = new bool[bendStates.Length];
            for (var i = 0; i < bendStates.Length; i++)
            {
                bendStateIsEvaluationMilestone[i] = BendStateReference.ReferenceStateIsBendEvaluationMilestone(bendStates[i]);
            }

            stateCount = bendStates.Length;
            // Null means the pattern has not been expanded; only the copying constructor fills
            // this mapping.
            stateIndexBeforeCopying = null;
            // This must run after bendStates is set; with no tail present it equals stateCount.
            numStatesBeforeCopyingWithoutTail = numStatesInPatternWithoutTail();

            // Compute the rest of the properties.
            dComputeTotalDuration();
            // stateCount is passed in, so it must already be assigned above.
            dComputeTransitionMatrix(stateCount);
        }

        /// <summary>
        /// Expands oldPattern into one state per pack: each original state s becomes
        /// stateMinDurations[s] consecutive copies, each with a minimum duration of 1.
        /// </summary>
        public BendPatternInfo(BendPatternInfo oldPattern, bool copyStatesToModelDurations)
        {
            // Failed validation is only logged and does not stop construction.
            if (oldPattern == null || oldPattern.bendStates == null || oldPattern.stateMinDurations == null || oldPattern.bendStates.Length != oldPattern.stateMinDurations.Length)
            {
                Debug.LogError("Invalid input.");
            }
            if (!copyStatesToModelDurations)
            {
                Debug.LogError("Option copyStatesToModelDuration = false has been removed as unnecessary. Use the other constructor for that.");
            }

            // For bendRelease this gives 1+2+2+1+2 = 8, and so eight expanded states.
            totalDuration = 0;
            for (int s = 0; s < oldPattern.stateMinDurations.Length; s++)
            {
                totalDuration += oldPattern.stateMinDurations[s];
            }
            stateCount = totalDuration;
            // This is carried over unchanged, so it still counts original states rather than
            // expanded copies.
            numStatesBeforeCopyingWithoutTail = oldPattern.numStatesBeforeCopyingWithoutTail;

            bendStates = new BendPhase[stateCount];
            stateMinDurations = new int[stateCount];
            bendStateIsEvaluationMilestone = new bool[stateCount];
            stateIndexBeforeCopying = new int[stateCount];
            transitionMatrix = new bool[stateCount, stateCount];

            // endStateId[s] is the index of the last copy of original state s; for durations
            // {1,2,1,1} it is {0,2,3,4}.
            int[] endStateId = new int[oldPattern.bendStates.Length];
            int arrayIndex = 0;
            for (int s = 0; s < oldPattern.bendStates.Length; s++)
            {
                endStateId[s] = arrayIndex + oldPattern.stateMinDurations[s] - 1;
                arrayIndex += oldPattern.stateMinDurations[s];
            }

            // Copy the states.
            arrayIndex = 0;
            for (int s = 0; s < oldPattern.bendStates.Length; s++)
            {
                for (int copyIndex = 0; copyIndex < oldPattern.stateMinDurations[s]; copyIndex++)
                {
                    bendStates[arrayIndex] = oldPattern.bendStates[s];
                    stateMinDurations[arrayIndex] = 1;
                    stateIndexBeforeCopying[arrayIndex] = s;
                    // A self-loop on every copy lets a path stay longer than the minimum in any
                    // copy.
                    transitionMatrix[arrayIndex, arrayIndex] = true;
                    // Take care of the transition possibilities.
                    if (copyIndex == 0)
                    {
                        // The first copy inherits every transition into s from other original
                        // states, but the source is the last copy of that state. This means a
                        // state is left only after all its copies are passed; the original
                        // self-transition is covered by the copy chain and the diagonal.
                        for (int transitioningState = 0; transitioningState < oldPattern.bendStates.Length; transitioningState++)
                        {
                            if (oldPattern.transitionMatrix[transitioningState, s] && transitioningState != s)
                            {
                                // There are transitions from the end of transitioningState to the first copy of the current state.
                                transitionMatrix[endStateId[transitioningState], arrayIndex] = true;
                            }
                        }
                    }
                    else
                    {
                        // Later copies are reachable only from the preceding copy, so the minimum
                        // duration is enforced by walking the chain.
                        transitionMatrix[arrayIndex - 1, arrayIndex] = true;
                    }
                    // Fix the evaluation milestones.
                    if (oldPattern.bendStateIsEvaluationMilestone[s] && copyIndex == oldPattern.stateMinDurations[s] - 1)
                    {
                        // Only the final copy of a milestone state is flagged; a bendGoal with
                        // duration 2 at copies 3 and 4 marks only 4.
                        bendStateIsEvaluationMilestone[arrayIndex] = true;
                    }
                    arrayIndex++;
                }
            }
        }

        /// <summary>
        /// totalDuration is the sum of all minimum durations; only the first constructor calls
        /// this.
        /// </summary>
        private void dComputeTotalDuration()
        {
            this.totalDuration = 0;
            for (int s = 0; s < bendStates.Length; s++)
            {
                totalDuration += stateMinDurations[s];
            }
        }

        /// <summary>
        /// Builds an n×n matrix indexed [from, to] whose true entries are the diagonal and to =
        /// from+1; the last state can only remain in place.
        /// </summary>
        private void dComputeTransitionMatrix(int n)
        {
            transitionMatrix = new bool[n, n];
            for (int fromState = 0; fromState < n; fromState++)
            {
                for (int toState = 0; toState < n; toState++)
                {
                    // Transitions are allowed only to the same state and to the next state.
                    if (toState == fromState || toState == fromState + 1)
                    {
                        transitionMatrix[fromState, toState] = true;
                    }
                    else
                    {
                        transitionMatrix[fromState, toState] = false;
                    }
                }
            }
        }

        /// <summary>
        /// Counts states up to the first bendGoalTail, or all states if none is present.
        /// </summary>
        private int numStatesInPatternWithoutTail()
        {
            int n = 0;
            while (n < bendStates.Length && bendStates[n] != BendPhase.bendGoalTail)
            {
                n++;
            }
            return n;
        }

        /// <summary>
        /// Counts milestone flags over stateCount entries, so it also works on expanded patterns.
        /// </summary>
        public sbyte numMilestonesInPattern()
        {
            sbyte n = 0;
            for (int i = 0; i < this.stateCount; i++)
            {
                if (bendStateIsEvaluationMilestone[i])
                {
                    n++;
                }
            }
            return n;
        }

        /// <summary>
        /// Returns the state index of the zero-based milestoneIndex-th milestone, or -1 if there
        /// are too few. For the expanded bend pattern, milestones sit at 0 and 3: index 1 returns
        /// 3, index 2 returns -1, and a negative index returns 0.
        /// </summary>
        public sbyte getStateIndexOfMilestone(int milestoneIndex)
        {
            int m = 0;
            sbyte n = 0;
            while (n < this.stateCount)
            {
                if (bendStateIsEvaluationMilestone[n])
                {
                    m++;
                }
                if (m > milestoneIndex)
                {
                    break;
                }
                n++;
            }
            if (n < this.stateCount)
            {
                return n;
            }
            return -1;
        }
    }
}
