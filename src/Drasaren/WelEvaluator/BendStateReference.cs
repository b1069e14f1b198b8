using UnityEngine;

namespace Drasaren.WelEvaluator
{
    /**
     * State reference object that defines the boundaries used when finding matching paths in the note and bend matching evaluation modules.
     */
    internal class BendStateReference
    {
        /**
         * The minimum possible lag id that can form a path. Is usually relative to a relevant state reference entry,
         * but may be hard coded to a fixed number, e.g., as the absolute difference between start and end input locations
         * in the Needleman-Wunsch algorithm.
         */
        public int minLagId = -1;

        /**
         * The maximum possible lag id that can form a path. Definition as for minLagId.
         */
        public int maxLagId = -1;

        /**
         * Path bend. The minimum negative difference that can be exhibited between two immediately
         *  consecutive lag ids in the path. Is defined relative to the distance between the models evaluated,
         *  not the shorter of the oldInput or newInput as in the T1 version.
         */
        public int minDiffLags = -1;

        /**
         * Path bend. The maximum positive difference that can be exhibited between two immediately
         *  consecutive lag ids in the path. Definition as for minDiffLags.
         */
        public int maxDiffLags = -1;

        public BendStateReference()
        {
        }

        /// <summary>
        /// Start, goal and release-goal states are milestones; the transitions and the goal tail
        /// are not.
        /// </summary>
        public static bool ReferenceStateIsBendEvaluationMilestone(BendPhase state)
        {
            switch (state)
            {
                case BendPhase.bendStart:
                case BendPhase.bendGoal:
                case BendPhase.releaseGoal:
                case BendPhase.preBendStart:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Fills the lag window and the step limits for one state. Every bound is measured from
        /// startLagId and is in lag units, with lagsPerHalftone lags per halftone.
        /// </summary>
        public void CreateBendState(BendPhase pattern, int nrOfFolds, int startLagId, float testTimeSlopeExtremum, int lagsPerHalftone, int maxBackwardLags, int maxForwardLags, int modelNrOfLags, int lagIdOffset, BendEvaluationMode bendEvaluationMode, EvaluationMode evaluationMode)
        {
            int minLagT1T2, maxLagT1T2;
            // A wide step limit that in practice leaves the step size within goal and start states
            // unconstrained.
            int maxDiffGoal = 100 * lagsPerHalftone;

            // Allows half a halftone either side of the start. Example: with 10 lags per halftone
            // and start 50, the window is 45 to 55.
            int minLagStart = startLagId - Mathf.RoundToInt((float)(lagsPerHalftone) * 0.5f);
            int maxLagStart = startLagId + Mathf.RoundToInt((float)(lagsPerHalftone) * 0.5f);
            // The goal window around the expected slope extremum, in halftones, has a tolerance of
            // half the extremum or 0.7 halftone on the low side, whichever is narrower. Example:
            // an extremum of 2 with 10 lags per halftone gives start + 13 to start + 27.
            minLagT1T2 = startLagId + Mathf.RoundToInt((float)lagsPerHalftone * Mathf.Max(0.5f * testTimeSlopeExtremum, testTimeSlopeExtremum - 0.7f));
            maxLagT1T2 = startLagId + Mathf.RoundToInt((float)lagsPerHalftone * Mathf.Min(1.7f * testTimeSlopeExtremum, testTimeSlopeExtremum + 0.7f));

            switch (pattern)
            {
                case BendPhase.bendStart:
                case BendPhase.releaseGoal:
                    minLagId = minLagStart;
                    maxLagId = maxLagStart;
                    minDiffLags = -maxDiffGoal;
                    maxDiffLags = maxDiffGoal;
                    break;
                case BendPhase.bendGoal:
                case BendPhase.preBendStart:
                    minLagId = minLagT1T2;
                    maxLagId = maxLagT1T2;
                    minDiffLags = -maxDiffGoal;
                    maxDiffLags = maxDiffGoal;
                    break;
                case BendPhase.bendGoalTail:
                    minLagId = startLagId - maxBackwardLags;
                    maxLagId = startLagId + maxForwardLags;
                    minDiffLags = -maxDiffGoal;
                    maxDiffLags = maxDiffGoal;
                    break;
                case BendPhase.upTransition:
                    minLagId = minLagStart;
                    maxLagId = maxLagT1T2;

                    // An up transition may only hold or rise; falling is never allowed.
                    minDiffLags = 0;
                    if (nrOfFolds == 1)
                    {
                        maxDiffLags = Mathf.RoundToInt((float)(lagsPerHalftone * testTimeSlopeExtremum));
                    }
                    else
                    {
                        // With several folds, the total rise is split into steps of about one per
                        // fold. Subtracting 0.99 keeps the step slightly larger than rise divided
                        // by (folds - 1).
                        maxDiffLags = Mathf.RoundToInt((float)(lagsPerHalftone * testTimeSlopeExtremum / ((float)nrOfFolds - 0.99f)));
                    }
                    // Forces a step of at least one lag so that the transition can still move.
                    if (maxDiffLags == 0)
                    {
                        maxDiffLags = 1;
                    }
                    break;
                case BendPhase.downTransition:
                    minLagId = minLagStart;
                    maxLagId = maxLagT1T2;
                    if (nrOfFolds == 1)
                    {
                        minDiffLags = Mathf.RoundToInt((float)(-lagsPerHalftone * testTimeSlopeExtremum));
                    }
                    else
                    {
                        minDiffLags = Mathf.RoundToInt((float)(-lagsPerHalftone * testTimeSlopeExtremum / ((float)nrOfFolds - 0.99f)));
                    }

                    // Mirrors the up transition: at least a one-lag fall must be possible.
                    if (minDiffLags == 0)
                    {
                        minDiffLags = -1;
                    }
                    // A down transition may only hold or fall.
                    maxDiffLags = 0;
                    break;
                default:
                    minLagId = -1;
                    maxLagId = -1;
                    minDiffLags = -1;
                    maxDiffLags = -1;
                    Debug.LogError("Bend state not recognized. Trouble ahead.");
                    break;
            }

            // Make sure that no regular bend state can cross into a bend goal tail area.
            if (startLagId - minLagId > maxBackwardLags)
            {
                minLagId = startLagId - maxBackwardLags;
            }
            if (maxLagId - startLagId > maxForwardLags)
            {
                maxLagId = startLagId + maxForwardLags;
            }

            // Do lag edge clippings.
            if (minLagId < 0)
            {
                minLagId = 0;
            }
            if (maxLagId >= modelNrOfLags)
            {
                maxLagId = modelNrOfLags - 1;
            }
            minLagId += lagIdOffset;
            maxLagId += lagIdOffset;
        }
    }
}
