/*
 * Decodes a bend from per-frame salience data. Once a note onset is found, a frame-by-frame
 * dynamic programme walks a bend state machine over a grid of lags. It keeps two columns of
 * partial scores and full back-pointer tables, so the best path can be recovered at any frame.
 * EvaluateBend is called repeatedly as frames arrive and resumes from the last decoded frame. It
 * runs a one-time onset quality check once the points window has passed, then judges the recovered
 * path for continuity, expression end and release duration. InitGlobals must run before each new
 * expression because the resume counters and salience reference live in instance fields. Each
 * verdict and each intermediate update goes through bendEvaluationState into the evaluator's event
 * queue.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Drasaren.DSPUtilities;
using Drasaren.VectorToolsAPI;

using Math=System.Math;

namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// Evaluates bends.
    /// </summary>
    internal class BendEvaluator
    {
        /// <summary>
        /// Backing field of the evaluationMode property, hidden from the debugger's variable view;
        /// EvaluateBend uses it to pick between the down and up machine sets.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private BendEvaluationMode _evaluationMode;

        /// <summary>
        /// Used for tradTap and singleNote.
        /// </summary>
        private const float cubeRootThrFraction = 0.95f;

        /// <summary>
        /// Read only when choosing the release state for the final check: if set and the machine's
        /// last state is bendGoalTail, that tail state counts as the release state.
        /// </summary>
        private bool includeBendGoalTail;

        /// <summary>
        /// Number of first frames that are used to find the reference salience.
        /// </summary>
        private const int referenceFrameCount = 10;

        /// <summary>
        /// Caps the decoding loop in time after the onset and, through the constructor, sets
        /// maxFrameCount and so the length of every per-frame table.
        /// </summary>
        private TimeSpan maxExpressionDuration;

        /// <summary>
        /// These three values replace the pitch-ratio, onset-ratio and onset-strength thresholds in
        /// qualifiesForNoteOnset when the mode is waitForNote; elsewhere the onset-strength
        /// threshold is 0.
        /// </summary>
        private const float rmsMic1Thresh_waitForNote = 0.15f;
        private const float pitchConfidenceMinThresh_waitForNote = 0.4f;
        private const float onsetStrengthMinThresh_waitForNote = 5f;

        #region Bend state machine

        /// <summary>
        /// Indexed by the numeric ExpressionType value; slots for non-bend types stay null, which
        /// EvaluateBend uses to reject non-bends. The down set is built from performingExercise
        /// patterns, the up set from bendTrainer patterns.
        /// </summary>
        private BendPatternInfo[] masterDownMachines;
        private BendPatternInfo[] masterUpMachines;

        #endregion

        /// <summary>
        /// Number of frames the tables can hold, from ceil(maxExpressionDuration / frame duration);
        /// the decoding loop stops before frame reaches it.
        /// </summary>
        private int maxFrameCount;
        /// <summary>
        /// One lag window and lag-step limit per machine state, rebuilt for the active machine at
        /// the start of each expression; sized for the largest machine.
        /// </summary>
        private BendStateReference[] decodingChunks;
        /// <summary>
        /// Best lag per state and frame, at index state + stateCount * frame; backtrack starts from
        /// here.
        /// </summary>
        private sbyte[] bestLags;
        /// <summary>
        /// Rolling DP scores with two frame columns, at index lag + lagCount * (state + stateCount
        /// * (frame % 2)); the previous frame is read while the current one is written.
        /// </summary>
        private float[] partialScores;
        /// <summary>
        /// Back pointers for each lag, state and frame, at lag + lagCount * (state + stateCount *
        /// frame), giving the predecessor's state and lag at frame - 1. Values are stored as sbyte,
        /// so only state and lag numbers up to 127 survive the cast.
        /// </summary>
        private sbyte[] backPointerStates;
        private sbyte[] backPointerLags;
        /// <summary>
        /// Maximum salience of each decoded frame inside the searched lag range; every match test
        /// compares a path salience against this.
        /// </summary>
        private float[] maxSals;
        /// <summary>
        /// Per-expression result object; the same instance is updated and queued on every call.
        /// </summary>
        internal BendEvaluationState bendEvaluationState;
        /// <summary>
        /// Path recovered by the last backtrack call with storePath set, indexed by frame since
        /// onset; later checks read these, so the last backtrack decides what they see.
        /// </summary>
        private float[] pathSals;
        private float[] pathRms;
        private int[] pathStates;
        private int[] pathLags;

        /// <summary>
        /// Lag-grid geometry. Lag id lagZero corresponds to the expected lag, ids below it to
        /// smaller lags, and lagRange ids above it cover the larger ones.
        /// </summary>
        private int windowSize;
        private int lagZero;
        private int lagRange;
        private int lagCount;

        /// <summary>
        /// Set once the onset search has succeeded, so later calls skip rebuilding the states and
        /// searching for the onset again.
        /// </summary>
        private bool validResult_;
        /// <summary>
        /// Set after the one-time onset quality check, which runs when decoding first passes
        /// notePointsEvalWindow.
        /// </summary>
        private bool strongOnsetSearchDone_;
        /// <summary>
        /// Result of that onset quality check; anchor tracking in the loop starts only after it is
        /// true.
        /// </summary>
        private bool noteOnsetQualified_;
        /// <summary>
        /// Circular-buffer index of the detected onset frame; decoded frame f lives at (this + f) %
        /// buffer length.
        /// </summary>
        private int bestMatch_NoteOnsetFrame;
        /// <summary>
        /// Peak cross-correlation score from the onset search; it feeds the pitch and onset ratios
        /// in qualifiesForNoteOnset.
        /// </summary>
        private float bestMatchScore;
        /// <summary>
        /// Index of the last decoded frame, or -1 before decoding; the next call resumes at this
        /// plus one.
        /// </summary>
        private int bestMatchCache_NumberEvaluatedStates;
        /// <summary>
        /// Last state and frame where a state at or after the last non-tail pattern state had a
        /// positive score, or -1 if none; this is the end point for the final backtrack.
        /// </summary>
        private int releaseState;
        private int currentReleaseFrame;
        /// <summary>
        /// Machine state of the next milestone to confirm, or -1 before the onset search.
        /// </summary>
        private int currentAnchorState;
        /// <summary>
        /// Last frame before salience first dropped under the hard threshold, or -1 while no drop
        /// has been seen.
        /// </summary>
        private int expressionEndFrame;
        /// <summary>
        /// Count of consecutive frames whose best state lies past the last non-tail pattern state.
        /// </summary>
        private int framesAfterEnd;

        /// <summary>
        /// Fractions of the reference salience: a frame below reference * 0.3 marks the end. The
        /// hard value drives decoding and the final end frame; the soft value bounds the mismatch
        /// check.
        /// </summary>
        public float expressionEndThresh_Hard = 0.3f;
        public float expressionEndThresh_Soft = 0.3f;
        /// <summary>
        /// Frames tolerated after the detected end. EvaluateBend overwrites it on every call: 5, or
        /// 8 or 6 for bend and bendHold depending on the mode.
        /// </summary>
        public int expressionEndSafetyMargin = 8;
        
        /// <summary>
        /// Consecutive matched frames required in the release-goal state. EvaluateBend sets it to 2
        /// or 4 for bend and bendHold; for other types it keeps its last value.
        /// </summary>
        public int releaseGoalDurationRequired = 2;

        /// <summary>
        /// Scales the 70-point pass mark in qualifiesForNoteOnset; at 0.7 a note onset needs at
        /// least 49 points.
        /// </summary>
        public float pointsThrScaler = 0.7f;
        /// <summary>
        /// Scales the tabled pitch-ratio and onset-ratio thresholds, except in waitForNote mode,
        /// where fixed constants replace them.
        /// </summary>
        public float punchThrScaler = 0.7f;

        /// <summary>
        /// Highest maxSals value over the first reference frames; -1 means no frame has been seen
        /// yet. isBelowEndThreshold uses it by default.
        /// </summary>
        private float maxSalGlobal = -1f;

        /// <summary>
        /// Builds both machine sets first, because their largest state count sizes decodingChunks
        /// and all DP tables. It then sizes every per-frame buffer from the expression duration
        /// divided by the frame duration.
        /// </summary>
        public BendEvaluator(int windowSize, int maxLagPeriods, float frameDurationSeconds,
            TimeSpan maxExpressionDuration, BendEvaluationMode evaluationMode)
        {
            this.evaluationMode = evaluationMode;
            this.maxExpressionDuration = maxExpressionDuration;
            int maxStateCount = CreateStateMachines();
            decodingChunks = new BendStateReference[maxStateCount];
            for (int i = 0; i < maxStateCount; i++)
            {
                decodingChunks[i] = new BendStateReference();
            }
            this.windowSize = windowSize;
            // Example: windowSize 4 and maxLagPeriods 2 give lagZero 3, lagRange 4 * 3 - 1 = 11
            // and lagCount 3 + 1 + 11 = 15 lag ids.
            lagZero = this.windowSize - 1;
            lagRange = this.windowSize * (maxLagPeriods + 1) - 1;
            lagCount = lagZero + 1 + lagRange;
            // Example: a 2 s maximum with 0.01 s frames gives maxFrameCount 200.
            maxFrameCount = Mathf.CeilToInt((float)this.maxExpressionDuration.TotalSeconds / frameDurationSeconds);
            // Tables use the largest state count, while EvaluateBend indexes them with the active
            // machine's stateCount, which is never larger, so any machine fits.
            bestLags = new sbyte[maxStateCount * maxFrameCount];
            partialScores = new float[lagCount * maxStateCount * 2];
            backPointerStates = new sbyte[lagCount * maxStateCount * maxFrameCount];
            backPointerLags = new sbyte[lagCount * maxStateCount * maxFrameCount];
            pathSals = new float[maxFrameCount];
            pathRms = new float[maxFrameCount];
            maxSals = new float[maxFrameCount];
            pathStates = new int[maxFrameCount];
            pathLags = new int[maxFrameCount];
            // The static buffer length is set from maxFrameCount before the state object is
            // created.
            BendEvaluationState.UpdateMaxEvalBufferLength(maxFrameCount);
            bendEvaluationState = new BendEvaluationState();
        }

        public BendEvaluationMode evaluationMode
        {
            get { return _evaluationMode; }
            set { _evaluationMode = value; }
        }

        /// <summary>
        /// Returns the largest stateCount over all machines built, or -1 if no ExpressionType is a
        /// bend.
        /// </summary>
        private int CreateStateMachines()
        {
            // The loop index is used both as the enum value and as the array slot.
            int bendTypesCount = Enum.GetValues(typeof(ExpressionType)).Length;
            masterDownMachines = new BendPatternInfo[bendTypesCount];
            masterUpMachines = new BendPatternInfo[bendTypesCount];

            int maxStateCountTmp = -1;
            for (int expressionType = 0; expressionType < bendTypesCount; expressionType++)
            {
                // A throwaway evaluation with extent 0 is built only to ask its type whether it is
                // a bend.
                var phantomExpression = new ExpressionEvaluation((ExpressionType)(sbyte)expressionType, 0f);
                if (phantomExpression.type.IsBend())
                {
                    var tmpMachine = new BendPatternInfo((ExpressionType)(sbyte)expressionType, BendEvaluationMode.performingExercise);
                    // Each machine is built from a mode-specific pattern and then passed through
                    // the copying constructor; the result's stateCount is what the tables must
                    // hold.
                    masterDownMachines[expressionType] = new BendPatternInfo(tmpMachine, true);
                    if (maxStateCountTmp < masterDownMachines[expressionType].stateCount)
                    {
                        maxStateCountTmp = masterDownMachines[expressionType].stateCount;
                    }

                    tmpMachine = new BendPatternInfo((ExpressionType)(sbyte)expressionType, BendEvaluationMode.bendTrainer); 
                    masterUpMachines[expressionType] = new BendPatternInfo(tmpMachine, true);
                    if (maxStateCountTmp < masterUpMachines[expressionType].stateCount)
                    {
                        maxStateCountTmp = masterUpMachines[expressionType].stateCount;
                    }
                }
            }

            return maxStateCountTmp;
        }

        /// <summary>
        /// Static entry point for an event at index i. It checks that the event has one active
        /// string carrying a bend expression, then sends mono input to monoSingleNote and poly
        /// input to the evaluator's poly bend evaluator. Other input types are only logged.
        /// </summary>
        public static void EvaluateSingleNoteWithBend(int i, EvaluationMode evaluationMode, UserInputType userInputType, ref int updateMarkupTime,
            WelEvaluator welEvaluator)
        {
            EvaluatorEvent singleNoteEvent = welEvaluator.events[i];

            int stringId = singleNoteEvent.getSingleNoteActiveStringId();
            // Rejects events with no expressions, no single active string (-1) or a non-bend
            // expression on that string.
            if (singleNoteEvent.expressions == null || stringId == -1 || singleNoteEvent.expressions[stringId] == null ||
                !singleNoteEvent.expressions[stringId].type.IsBend()) {
                Debug.LogError ("EvaluateSingleNoteWithBend called for event with pitchedStringCount != 1 or without bend expression.");
                return;
            }

            if (userInputType == UserInputType.Mono)
            {
                BendEvaluator.monoSingleNote(singleNoteEvent, evaluationMode, ref updateMarkupTime);
            }
            else if (userInputType == UserInputType.Poly)
            {
                welEvaluator.polyBendEvaluator.evaluateSingleNoteWithBends(i, stringId, evaluationMode, ref updateMarkupTime, welEvaluator);
            }
            else
            {
                Debug.LogError ("Unknown userInputType " + userInputType);
            }
        }
        /// <summary>
        /// Turns an already computed bend score into the event's single-note result. It does not
        /// decode anything itself and returns early if the expression has no result yet.
        /// </summary>
        private static void monoSingleNote(EvaluatorEvent singleNoteEvent, EvaluationMode evaluationMode, ref int updateMarkupTime)
        {
            if (!BendExpressionCheck.IsSingleBend(singleNoteEvent.expressions))
            {
                return;
            }
            int stringId = singleNoteEvent.getSingleNoteActiveStringId();
            // Extents above 4 semitones (plus a small epsilon) are skipped without touching the
            // event.
            if (singleNoteEvent.expressions[stringId].extentMIDI > 4f + MathConstants.sqrtEpsilon)
            {
                Debug.LogWarning("Bend extentMIDI > maxBendExtentSemitones. Not evaluating at all.");
                return;
            }
            var scoreResultMaybe = singleNoteEvent.expressions[stringId].GetEvaluationResult();
            if (!scoreResultMaybe.HasValue)
            {
                Debug.LogError("evaluateSingleNoteWithBend: expression should have been evaluated by now.");
                return;
            }

            // In waitForNote mode, a pending nonzero markup time before the search end time holds
            // back the success markup.
            bool delayMarkup = (evaluationMode == EvaluationMode.waitForNote &&
                                updateMarkupTime != 0 && updateMarkupTime < WelEvaluator.singleNoteSearchEndTime);

            // A score of 70 or more marks the event fully correct and sets updateMarkupTime to 0
            // so it is marked up at once. Otherwise the string quality is zeroed and a rejection
            // counter is started.
            if (scoreResultMaybe.Value.score >= 70f && !delayMarkup)
            {
                singleNoteEvent.resultPercent = 100f;
                updateMarkupTime = 0; // this means that the event should be marked up immediately.
                singleNoteEvent.framesRejectedSinceSearchingForBestMatch = 0;
                singleNoteEvent.exEventRejectReason = ExEventRejectReason.none;
            }
            else
            {
                singleNoteEvent.qualityByStringMaybe [stringId] = 0f;
                if (singleNoteEvent.framesRejectedSinceSearchingForBestMatch == 0)
                {
                    // The counter is set to referenceFrameCount (10) only if it was 0, so an
                    // already running count is kept.
                    singleNoteEvent.framesRejectedSinceSearchingForBestMatch = referenceFrameCount;
                }
                singleNoteEvent.exEventRejectReason = ExEventRejectReason.unClassified;
            }
            // Reports the change for the active string; it runs on both the success and the
            // rejection path.
            singleNoteEvent.resultByActiveStringHaveChanged (false);
        }

        /// <summary>
        /// Finds the note onset by cross-correlating the diffSals feature over a lag window around
        /// state 0's lag range. It returns true only when the best correlation is positive; the
        /// onset frame and that score come back through the out parameters.
        /// </summary>
        private bool _detectNoteOnsetForBendExpression(int i, EvaluationMode evaluationMode, int lagOffset, 
            out int detectedPitchedNoteStartFrame, out float xcorrCosDiffNoteOnsetMax, WelEvaluator welEvaluator)
        {
            int lastEvalFrameId = welEvaluator.lastEvalFrameId;

            int halfWindow = windowSize / 2;
            // Converts state 0's lag ids to feature indices by subtracting lagOffset and widens by
            // half a window. Example: windowSize 4, minLagId 10, lagOffset 3 gives 10 - 3 - 2 = 5.
            int minLag = decodingChunks[0].minLagId - lagOffset - halfWindow;
            if (minLag < 0)
            {
                minLag = 0;
            }
            int maxLag = decodingChunks[0].maxLagId - lagOffset + halfWindow;
            // Clamped to the last valid index of the newest frame's diffSals array.
            if (maxLag >= welEvaluator.evaluationFrames[lastEvalFrameId].diffSals.Length)
            {
                maxLag = welEvaluator.evaluationFrames[lastEvalFrameId].diffSals.Length - 1;
            }
            int success_dummy = 0;
            // The success flag from the shared evaluator is discarded; only the onset frame and
            // the correlation maximum are used.
            EvaluationFunctions.EvaluateEvent (out detectedPitchedNoteStartFrame, out xcorrCosDiffNoteOnsetMax, i, ExerciseEventType.singleNoteWithBend, evaluationMode, 
                welEvaluator,
                999,
                out success_dummy, 
                EvaluationSettings.notePointsEvalWindow,
                PeakAndLevelFeature.diffSals, 
                minLag, 
                maxLag,
                null);

            return xcorrCosDiffNoteOnsetMax > 0f;
        }

#region backward DP
        /// <summary>
        /// Returns the maximal sal of the given frame within the searched lag range.
        /// The global maximum is updated from the first frames only.
        /// </summary>
        private float maxSalInFrame (int onsetFrame, int frame, int referenceFrames,
            int expectedLag, SalienceFrame[] frames, out int maxSalLag)
        {
            // Frame is an offset from the onset, wrapped into the circular buffer. Salience index
            // expectedLag - lagZero through expectedLag + lagRange corresponds to lag ids 0 to
            // lagCount - 1.
            int testFrameId = (onsetFrame + frame) % frames.Length;
            int min = expectedLag - lagZero < 0 ? 0 : expectedLag - lagZero;
            // The upper bound is clamped with the onset frame's salience length, which is the same
            // array size as other frames in the buffer.
            int max = expectedLag + lagRange >= frames[onsetFrame].sals.Length ?
                frames [onsetFrame].sals.Length - 1 : expectedLag + lagRange;
            
            float maxSal = -1f;
            // maxSalLag is returned as a salience index, not as a lag id.
            maxSalLag = 0;
            for(int iter = min; iter <= max; iter++)
            {
                if (maxSal < frames[testFrameId].sals[iter])
                {
                    maxSal = frames[testFrameId].sals[iter];
                    maxSalLag = iter;
                }
            }

            // Only frames below referenceFrames raise the global reference, so later loud frames
            // cannot move the end threshold.
            if (frame < referenceFrames && maxSalGlobal < maxSal)
            {
                maxSalGlobal = maxSal;
            }

            return maxSal;
        }

        /// <summary>
        /// Passing -1 for referenceSal falls back to maxSalGlobal. Example: reference 2.0 and
        /// threshold 0.3 flag the frame when its maximum is below 0.6.
        /// </summary>
        private bool isBelowEndThreshold(int frame, float threshold, float referenceSal = -1f)
        {
            if (referenceSal == -1f)
            {
                referenceSal = maxSalGlobal;
            }
            return maxSals[frame] < referenceSal * threshold;
        }

        /// <summary>
        /// Scans from frame 0 with a running reference taken from the first referenceFrameCount
        /// frames only. It returns the frame before the first one under reference * threshold, or
        /// lastFrame if no frame drops.
        /// </summary>
        private int findExpressionEnd(int lastFrame, float threshold)
        {
            float referenceSal = -1f;
            for (int frame = 0; frame <= lastFrame; frame++)
            {
                // Frame 0 seeds the reference with its own value, so with a positive threshold
                // below 1 frame 0 can only drop when its salience is negative.
                if (frame < referenceFrameCount && referenceSal < maxSals[frame])
                {
                    referenceSal = maxSals[frame];
                }
                if (isBelowEndThreshold(frame, threshold, referenceSal))
                {
                    return frame - 1;
                }
            }
            return lastFrame;
        }

        /// <summary>
        /// Follows the back pointers from the given state and frame to the onset frame.
        /// Optionally stores the path and checks that every frame on it is close to the maximal sal.
        /// </summary>
        private bool backtrack(int endState, int stateCount, int frame, int onsetFrame, SalienceFrame[] frames,
            int lagOffset, bool storePath, bool checkSals, BendPatternInfo stateMachine = null)
        {
            // The path is stored or checked at the end frame first; each earlier frame is then
            // reached through the back pointers stored one frame later.
            bool allMatched = true;
            // The end frame has no back pointer to itself, so its lag comes from bestLags, and the
            // state is the one passed in.
            int lag = bestLags[endState + stateCount * frame];
            int frameId = (onsetFrame + frame) % frames.Length;
            int state = endState;
            if (storePath)
            {
                pathLags[frame] = lag;
                pathStates[frame] = state;
                // Lag ids are turned back into salience indices by subtracting lagOffset.
                pathSals[frame] = frames[frameId].sals[lag - lagOffset];
                pathRms[frame] = frames[frameId].rmsMicMinusCrosstalk;
            }
            if (checkSals && !_fJCTeeB(frames[frameId].sals[lag - lagOffset], maxSals[frame]))
            {
                allMatched = false;
            }
            frame--;
            frameId = (onsetFrame + frame) % frames.Length;
            while (frame >= 0)
            {
                // Pointers stored at frame + 1 name the state and lag at the current frame; the
                // state is updated first, and the lag read uses the old lag.
                int pointerOffset = lagCount * (state + stateCount * (frame + 1));
                state = backPointerStates[lag + pointerOffset];
                int nextLag = lag;
                lag = backPointerLags[lag + pointerOffset];
                if (storePath)
                {
                    pathLags[frame] = lag;
                    pathStates[frame] = state;
                    pathSals[frame] = frames[frameId].sals[lag - lagOffset];
                    pathRms[frame] = frames[frameId].rmsMicMinusCrosstalk;
                }
                if (checkSals && !_fJCTeeB(frames[frameId].sals[lag - lagOffset], maxSals[frame]))
                {
                    // At frame 0, a weak salience is forgiven when the lag the path takes at frame
                    // 1 still lies inside the frame-0 state's lag window.
                    if (frame > 0 || nextLag < decodingChunks[state].minLagId || nextLag > decodingChunks[state].maxLagId)
                    {
                        allMatched = false;
                    }
                }
                frame--;
                // The buffer index steps back in parallel with frame and wraps from -1 to the
                // buffer end.
                frameId--;
                if (frameId == -1)
                {
                    frameId = frames.Length - 1;
                }
            }
            return allMatched;
        }

        /// <summary>
        /// Returns true when sal is at least cubeRootThrFraction times maxSal; for example, with
        /// maxSal 2.0 it needs 1.9.
        /// </summary>
        private bool _fJCTeeB(float sal, float maxSal)
        {
            return sal >= cubeRootThrFraction * maxSal;
        }
        /// <summary>
        /// One Viterbi step for a single state at frame currentFrameId (a frame offset;
        /// evaluationFrameId is its buffer slot). For each allowed lag it takes the best previous
        /// score over permitted predecessor states and lag steps, records a back pointer, then adds
        /// this frame's salience. It returns the best resulting score and its lag.
        /// </summary>
        private float updateStateScores (int stateMachineId, int currentFrameId,
            int evaluationFrameId, int stateCount, BendPatternInfo currentStateMachine,
            BendStateReference[] decodingChunks, SalienceFrame[] frames, int lagOffset, float[] maxSals,
            out sbyte bestLag)
        {
            int minDiffLag = decodingChunks[stateMachineId].minLagId;
            int maxDiffLag = decodingChunks[stateMachineId].maxLagId;
            int pointerOffset = lagCount * (stateMachineId + stateCount * currentFrameId);
            // Column of the current frame's parity; the predecessor column is the other parity, so
            // frame 0 must already be filled before frame 1.
            int current_stateMachineId = lagCount * (stateMachineId + stateCount * (currentFrameId % 2));

            float appliedLogLike = -88888f;
            bestLag = 0;

            for (int lag = minDiffLag; lag <= maxDiffLag; lag++)
            {
                partialScores[lag + current_stateMachineId] = -88888f;

                // we limit the possible lags by the allowed change of lag between frames
                int minLag = lag - decodingChunks[stateMachineId].maxDiffLags;
                if (minLag < 0)
                {
                    minLag = 0;
                }
                // Predecessor lags are limited so the step lag - previous lag stays between
                // minDiffLags and maxDiffLags. Example: minDiffLags -1, maxDiffLags 2 and lag 10
                // allow previous lags 8 to 11.
                int maxLag = lag - decodingChunks[stateMachineId].minDiffLags;
                if (maxLag >= lagCount)
                {
                    maxLag = lagCount - 1;
                }

                // now we search for all previous states, if they are possible in the finite
                // state machine construction.
                for (sbyte otherStateMachineId = 0; otherStateMachineId < stateCount; otherStateMachineId++)
                {
                    // transitionMatrix[from, to]; a state may also precede itself if the matrix
                    // allows it.
                    if (!currentStateMachine.transitionMatrix[otherStateMachineId, stateMachineId])
                    {
                        continue;
                    }

                    float maxOtherStateLike = -88888f;
                    int lagOtherState = -1;
                    // Predecessor column from the previous frame; unreachable entries hold -88888,
                    // so they lose to any real score.
                    int otherStateMachineId_FrameId = lagCount * (otherStateMachineId + stateCount * ((currentFrameId - 1) % 2));
                    for (int searchLag = minLag; searchLag <= maxLag; searchLag++)
                    {
                        if (maxOtherStateLike < partialScores[searchLag + otherStateMachineId_FrameId])
                        {
                            maxOtherStateLike = partialScores[searchLag + otherStateMachineId_FrameId];
                            lagOtherState = searchLag;
                        }
                    }
                    // Using <= lets a later predecessor state with an equal score overwrite the
                    // back pointer, while within one state the first lag with the best score wins.
                    if (partialScores[lag + current_stateMachineId] <= maxOtherStateLike)
                    {
                        partialScores[lag + current_stateMachineId] = maxOtherStateLike;
                        backPointerStates[lag + pointerOffset] = otherStateMachineId;
                        backPointerLags[lag + pointerOffset] = (sbyte)lagOtherState;
                    }
                }

                // The score adds salience only, so the path maximises the summed salience along
                // allowed lags.
                partialScores[lag + current_stateMachineId] += frames[evaluationFrameId].sals[lag - lagOffset];
                if (appliedLogLike < partialScores[lag + current_stateMachineId])
                {
                    appliedLogLike = partialScores[lag + current_stateMachineId];
                    bestLag = (sbyte)lag;
                }
            }

            // Lags outside the state's window are reset to -88888 in this column, so the next
            // frame cannot continue from values left by two frames earlier.
            VectorAPI.FillWithValue(partialScores.Slice(current_stateMachineId, minDiffLag), 1, -88888f);
            VectorAPI.FillWithValue(partialScores.Slice(maxDiffLag + 1 + current_stateMachineId, lagCount - (maxDiffLag + 1)), 1, -88888f);
            return appliedLogLike;
        }
#endregion
        /// <summary>
        /// Decides from the backtracked path and frame features whether the onset is a real played
        /// note. It builds a clamped 0 to 100 points score from salience ratios averaged over the
        /// points window and compares points, crosstalk ratio, pitch ratio, onset ratio and onset
        /// strength with thresholds. As side effects it writes the measured ratios and points onto
        /// the event.
        /// </summary>
        private bool qualifiesForNoteOnset (IList<EvaluatorEvent> events, int eventId, int stringId, ExpressionEvaluation expression, EvaluationMode evalMode,
            int[] lags, SalienceFrame[] frames, int currentFrameId, int lagOffset, float pointsBias, float pointsGain,
            out ExpressionRejectReason rejectReason)
        {
            bool qualifies = true;
            // A weak salience on the first path frame is accepted only if the path's lags at
            // frames 1 and 2 fit the frame-0 state's window and step limits.
            if(!_fJCTeeB(frames[bestMatch_NoteOnsetFrame].sals[lags[0] - lagOffset], maxSals[0]))
            {
                if(!isLagValidForState(pathStates[0], 1) || !isLagValidForState(pathStates[0], 2))
                {
                    qualifies = false;
                }
            }

            // Onset correlation divided by the current frame's micStdCubeRoot and by the onset
            // frame's maxDiffSal; the epsilon keeps a zero divisor from dividing by zero.
            float pitchRatio = bestMatchScore / (frames [currentFrameId].micStdCubeRoot + MathConstants.sqrtEpsilon);
            float onsetRatio = bestMatchScore / (frames [bestMatch_NoteOnsetFrame].maxDiffSal + MathConstants.sqrtEpsilon);
            float onsetStrength = frames [bestMatch_NoteOnsetFrame].onsetStrength;
            // Onset strength is the largest value over the onset frame and the two frames before
            // it, wrapped in the buffer.
            for (int k = -2; k <= 0; k++)
            {
                float other = frames [(bestMatch_NoteOnsetFrame + k + frames.Length) % frames.Length].onsetStrength;
                if (onsetStrength < other)
                {
                    onsetStrength = other;
                }
            }
            float pathSalRatio = 0f, meanSalRatio = 0f, rmsRatio = 0f;
            int frameCount = 0;
            int frameCounter = bestMatch_NoteOnsetFrame;
            // Averages over frames from the onset up to notePointsEvalWindow later, pairing each
            // with the path lag of the same offset.
            while(frames[frameCounter].timeStamp <= frames[bestMatch_NoteOnsetFrame].timeStamp + EvaluationSettings.notePointsEvalWindow)
            {
                pathSalRatio += frames[frameCounter].sals[lags[frameCount] - lagOffset] /
                    (frames[frameCounter].maxSal + MathConstants.sqrtEpsilon);
                meanSalRatio += frames[frameCounter].meanSal / (frames[frameCounter].maxSal + MathConstants.sqrtEpsilon);
                rmsRatio += frames[frameCounter].rmsMicMinusCrosstalk / (frames[frameCounter].rmsMicTotal + MathConstants.sqrtEpsilon);
                frameCount++;
                frameCounter++;
                if (frameCounter == frames.Length)
                {
                    frameCounter = 0;
                }
            }
            // The epsilon keeps an empty window from dividing by zero.
            pathSalRatio /= frameCount + MathConstants.sqrtEpsilon;
            meanSalRatio /= frameCount + MathConstants.sqrtEpsilon;
            rmsRatio /= frameCount + MathConstants.sqrtEpsilon;

            const int bendStrength = 0;
            int safeMicID = events[eventId].safeMicID;
            const int polyphonicSetup = 6;
            // Parameter row 0 with columns offset by 30 per mic: stringId gives the path weight
            // (scaled by pointsGain, plus pointsBias), +6 the mean weight and +12 the constant
            // term.
            float pathSalWeight = pointsBias + pointsGain * SingleNoteParameters.singleNotePars [bendStrength, stringId + 30 * safeMicID];
            float meanSalWeight = SingleNoteParameters.singleNotePars [bendStrength, stringId + polyphonicSetup + 30 * safeMicID];
            float constantWeight = SingleNoteParameters.singleNotePars [bendStrength, stringId + 2 * polyphonicSetup + 30 * safeMicID];
            float points = pathSalWeight * pathSalRatio + meanSalWeight * meanSalRatio + constantWeight * 1f;
            // Points are clamped to 0 to 100 before they are stored on the event and tested.
            if (points < 0f)
            {
                points = 0f;
            }
            if (points > 100f)
            {
                points = 100f;
            }

            // compare results to thresholds

            events[eventId].crosstalkFreeRmsRatio = rmsRatio;
            events[eventId].detectedOnsetTime = frames [bestMatch_NoteOnsetFrame].timeStamp;
            events[eventId].qualityByStringMaybe [stringId] = points;
            events[eventId].onsetSalienceRatio = onsetRatio;
            // The crosstalk-ratio threshold comes from column stringId + 12 and is not scaled; the
            // pitch (+0) and onset (+6) thresholds are scaled by punchThrScaler.
            float thresh = SingleNoteParameters.singleNoteThreshs [bendStrength, stringId + 2 * polyphonicSetup];
            float pitchThresh = punchThrScaler * SingleNoteParameters.singleNoteThreshs [bendStrength, stringId + 0 * polyphonicSetup];
            float onsetThresh = punchThrScaler * SingleNoteParameters.singleNoteThreshs [bendStrength, stringId + polyphonicSetup];
            float onsetStrengthThresh = 0f;

            if (evalMode == EvaluationMode.waitForNote)
            {
                pitchThresh = rmsMic1Thresh_waitForNote;
                onsetThresh = pitchConfidenceMinThresh_waitForNote;
                onsetStrengthThresh = onsetStrengthMinThresh_waitForNote;
            }
            // All conditions must hold; any failure reports noteOnsetNotFound.
            if (points >= pointsThrScaler * 70f &&
                rmsRatio > thresh &&
                pitchRatio > pitchThresh &&
                onsetRatio > onsetThresh &&
                onsetStrength > onsetStrengthThresh &&
                qualifies)
            {
                rejectReason = ExpressionRejectReason.none;
                return true;
            }
            rejectReason = ExpressionRejectReason.noteOnsetNotFound;
            return false;
        }

        /// <summary>
        /// Resets every resume and result field for a new expression and fills the pitch curve with
        /// -1. Without this, EvaluateBend would continue from the previous expression's onset and
        /// frame count.
        /// </summary>
        public void InitGlobals()
        {
            validResult_ = false;
            strongOnsetSearchDone_ = false;
            noteOnsetQualified_ = false;
            bestMatch_NoteOnsetFrame = -1;
            bestMatchScore = -1f;
            bestMatchCache_NumberEvaluatedStates = -1;
            maxSalGlobal = -1f;
            currentReleaseFrame = -1;
            releaseState = -1;
            currentAnchorState = -1;
            expressionEndFrame = -1;
            framesAfterEnd = 0;
            IListExtensions.Fill<float>(bendEvaluationState.PitchCurveMidi, -1f);
        }

        /// <summary>
        /// Incremental decoder for the bend expression on one string. Each call extends the DP with
        /// newly arrived frames, checks the onset once, and follows release and end. It then either
        /// queues an interim state and waits, or gives a final verdict through
        /// rejectUnsatisfactoryExpression, which is also used for success. forceFinish makes
        /// duringMetering calls conclude even when no more frames are pending.
        /// </summary>
        public void EvaluateBend(int eventId, int stringId, bool forceFinish, 
            EvaluationMode evalMode, int expectedLag, float pointsBias, float pointsGain, WelEvaluator welEvaluator)
        {
            EvaluatorEvent welEvent = welEvaluator.events[eventId];
            SalienceFrame[] evaluationFrames = welEvaluator.evaluationFrames;
            int lastEvalFrameId = welEvaluator.lastEvalFrameId;
            float[] pitchCurveMidi = bendEvaluationState.PitchCurveMidi;
            bendEvaluationState.SetInfo(eventId, welEvent.Event, welEvent.Time.Duration,
                TimeExtensions.FromSamplesAndRate(welEvaluator.recordedSamplesHistoryCount, (double)welEvaluator.sampleRate));

            // duringMetering waits until the newest frame is past the onset plus tolerance; both
            // valid modes stop once the expression has a result; other modes are logged and
            // ignored.
            switch (evalMode) {
            case EvaluationMode.duringMetering:
                if (evaluationFrames [lastEvalFrameId].timeStamp <= welEvent.OnsetTime + welEvaluator.evalTimeTolerance ||
                    welEvent.expressions [stringId].evaluationWasDone) {
                    return;
                }
                break;
            case EvaluationMode.waitForNote:
                if (welEvent.expressions [stringId].evaluationWasDone) {
                    return;
                }
                break;
            default:
                Debug.LogError ("Invalid EvaluationMode.");
                return;
            }
            ExpressionEvaluation bendExpression = welEvent.expressions [stringId];
            int eType = (sbyte)bendExpression.type;
            // A null slot means CreateStateMachines found this type is not a bend.
            if (masterDownMachines [eType] == null) {
                Debug.LogWarning ("ExpressionEvaluation type is not a bend.");
                return;
            }
            float extentMIDI = bendExpression.extentMIDI;
            BendPatternInfo masterMachine = null;
            // The machine set follows the evaluationMode property, not the evalMode argument.
            if (evaluationMode == BendEvaluationMode.performingExercise) {
                masterMachine = masterDownMachines [eType];
            } else if (evaluationMode == BendEvaluationMode.bendTrainer) {
                masterMachine = masterUpMachines [eType];
            }

            expressionEndSafetyMargin = 5;
            if (bendExpression.type == ExpressionType.bend ||
                bendExpression.type == ExpressionType.bendHold) {
                if (evaluationMode == BendEvaluationMode.performingExercise) {
                    expressionEndSafetyMargin = 8;
                    releaseGoalDurationRequired = 2;
                } else if (evaluationMode == BendEvaluationMode.bendTrainer) {
                    expressionEndSafetyMargin = 6;
                    releaseGoalDurationRequired = 4;
                }
            }

            int stateCount = masterMachine.stateCount;
            // Example: lagZero 3 and expectedLag 20 give lagOffset -17, so lag id 3 reads salience
            // index 20.
            int lagOffset = lagZero - expectedLag;

            // Buffer slot after the newest frame; decoding stops when it reaches this slot.
            int nextEvaluationFrame = (lastEvalFrameId + 1) % evaluationFrames.Length;

            // Note onset search.
            if (!validResult_)
            {
                // Runs only on the first call, or again after a failed onset search left
                // validResult_ false.
                bool bendTrainer = evalMode == EvaluationMode.waitForNote && welEvent.isBendTrainerEvent;

                welEvent.resetEvaluation(bendTrainer);
                // Stores the milestone count; the anchor counter is compared with this to choose
                // between pitchTrackBroken and garbageAfterExpressionEnd.
                bendExpression.singleNoteUnambiguousExpressionDurationInFrames = masterMachine.numMilestonesInPattern();
                currentAnchorState = masterMachine.getStateIndexOfMilestone(0);

                for (int state = 0; state < stateCount; state++)
                {
                    // Each state's lag window and step limits are derived from its bend phase,
                    // minimum duration, expected lag and bend extent for this expression.
                    decodingChunks [state].CreateBendState (
                        masterMachine.bendStates [state], masterMachine.stateMinDurations [state], 
                        expectedLag, extentMIDI, 7, 
                        lagZero, lagRange,
                        evaluationFrames [0].sals.Length,
                        lagOffset, evaluationMode, evalMode);
                }

                // Fills bestMatch_NoteOnsetFrame and bestMatchScore as it searches; on failure the
                // expression is rejected and no decoding starts.
                bool foundNoteOnsetSuccessfully = _detectNoteOnsetForBendExpression (eventId, evalMode, lagOffset, 
                    out bestMatch_NoteOnsetFrame, out bestMatchScore, welEvaluator);

                if (!foundNoteOnsetSuccessfully)
                {
                    rejectUnsatisfactoryExpression (welEvaluator, welEvent, bendExpression, false, ExpressionRejectReason.noteOnsetNotFound);
                    return;
                }
                validResult_ = true;
            }

            // Resumes one frame after the last decoded one; the first call starts at 0.
            int frame = bestMatchCache_NumberEvaluatedStates + 1;
            int frameId = (bestMatch_NoteOnsetFrame + frame) % evaluationFrames.Length;
            int maxSalLag = 0;

            // Frame 0 seeds the DP: every state column is set to -88888, then only state 0 gets
            // the onset frame's saliences, so every path starts in state 0.
            if (frame == 0)
            {
                maxSals[frame] = maxSalInFrame (bestMatch_NoteOnsetFrame, frame, referenceFrameCount, expectedLag, evaluationFrames, out maxSalLag);

                // constructs the start 
                for (int state = 0; state < stateCount; state++)
                {
                    int scoreColumn = lagCount * (state + stateCount * (frame % 2));
                    VectorAPI.FillWithValue(partialScores.Slice(scoreColumn, lagCount), 1, -88888f);

                    int pointerOffset = lagCount * (state + stateCount * frame);
                    if (state == 0)
                    {
                        for (int lag = decodingChunks [state].minLagId; lag <= decodingChunks [state].maxLagId; lag++)
                        {
                            partialScores[lag + scoreColumn] = evaluationFrames[bestMatch_NoteOnsetFrame].sals[lag - lagOffset];
                            // A back pointer of -1 marks the start of the path.
                            backPointerStates[lag + pointerOffset] = -1;
                            backPointerLags[lag + pointerOffset] = -1;
                        }
                    }
                }
                bestMatchCache_NumberEvaluatedStates = 0;
                frame++;
                frameId = (bestMatch_NoteOnsetFrame + frame) % evaluationFrames.Length;
            }

            // Machine state of the final milestone; reaching it on the path completes the anchor
            // count.
            int lastAnchorState = masterMachine.getStateIndexOfMilestone(bendExpression.singleNoteUnambiguousExpressionDurationInFrames - 1);

            int bestState = -1;

            // Processes frames up to the newest one, within maxFrameCount and within
            // maxExpressionDuration of the onset timestamp.
            while (frameId != nextEvaluationFrame &&
                (frame < maxFrameCount &&
                    evaluationFrames[frameId].timeStamp <= evaluationFrames [bestMatch_NoteOnsetFrame].timeStamp + maxExpressionDuration))
            {
                maxSals[frame] = maxSalInFrame (bestMatch_NoteOnsetFrame, frame, referenceFrameCount,
                    expectedLag, evaluationFrames, out maxSalLag);

                // builds the dynamic programming matrix iteratively.
                float bestScore = -1f;
                float stateScore = -1f;
                for (int state = 0; state < stateCount; state++)
                {
                    stateScore = updateStateScores (state, 
                        frame, 
                        frameId, 
                        stateCount, 
                        masterMachine,
                        decodingChunks, 
                        evaluationFrames, 
                        lagOffset, 
                        maxSals, 
                        out bestLags[state + stateCount * frame]
                    );
                    // The epsilon makes ties keep the earlier state.
                    if (bestScore + MathConstants.sqrtEpsilon < stateScore)
                    {
                        bestScore = stateScore;
                        bestState = state;
                    }

                    // After the onset check has passed, a state at or beyond the current anchor
                    // with a positive score whose whole path stays within 95% of each frame's
                    // maximum confirms one milestone. The anchor then moves to the next milestone;
                    // the field counts confirmed milestones.
                    if (currentAnchorState != -1 && state >= currentAnchorState && noteOnsetQualified_ && stateScore > 0f)
                    {
                        bool foundMatch = backtrack (state, stateCount, frame, bestMatch_NoteOnsetFrame, evaluationFrames, lagOffset, false, true, masterMachine);
                        if (foundMatch)
                        {
                            bendExpression.singleNoteAnchorPositionAlignedWithExpressionBeginningInMs++;
                            currentAnchorState = masterMachine.getStateIndexOfMilestone(bendExpression.singleNoteAnchorPositionAlignedWithExpressionBeginningInMs);
                        }
                    }
                    // The last state in this loop with a positive score whose pre-copy index is at
                    // least the last non-tail index becomes the release candidate for this frame.
                    if (masterMachine.stateIndexBeforeCopying[state] >= masterMachine.numStatesBeforeCopyingWithoutTail - 1 &&
                        stateScore > 0f)
                    {
                        currentReleaseFrame = frame;
                        releaseState = state;
                    }
                }
                // Saved per frame so an early return still resumes correctly.
                bestMatchCache_NumberEvaluatedStates = frame;

                // One-time check once decoding passes the points window: the best path so far is
                // stored and tested, and the expression is rejected at once if it fails.
                if (!strongOnsetSearchDone_ && evaluationFrames [frameId].timeStamp > evaluationFrames [bestMatch_NoteOnsetFrame].timeStamp + EvaluationSettings.notePointsEvalWindow)
                {
                    ExpressionRejectReason rejectReason;
                    if (bestScore > 0f)
                    {
                        backtrack (bestState, stateCount, frame, bestMatch_NoteOnsetFrame, evaluationFrames, lagOffset, true, false, null);
                        noteOnsetQualified_ = qualifiesForNoteOnset (welEvaluator.events, eventId, stringId, bendExpression, evalMode, 
                            pathLags, evaluationFrames, lastEvalFrameId, 
                            lagOffset, pointsBias, pointsGain, out rejectReason);
                    }
                    else
                    {
                        noteOnsetQualified_ = false;
                        rejectReason = ExpressionRejectReason.noteOnsetNotFound;
                    }
                    strongOnsetSearchDone_ = true;
                    if (!noteOnsetQualified_)
                    {
                        rejectUnsatisfactoryExpression (welEvaluator, welEvent, bendExpression, false, rejectReason);
                        return;
                    }
                }

                // Counts consecutive frames whose best state is past the non-tail pattern.
                // Example: a margin of 8 rejects on the 17th such frame in a row.
                if (bestState != -1 && masterMachine.stateIndexBeforeCopying [bestState] > masterMachine.numStatesBeforeCopyingWithoutTail - 1)
                {
                    framesAfterEnd++;
                    if (framesAfterEnd > expressionEndSafetyMargin + expressionEndSafetyMargin)
                    {
                        rejectUnsatisfactoryExpression (welEvaluator, welEvent, bendExpression, false, ExpressionRejectReason.garbageAfterExpressionEnd);
                        return;
                    }
                }
                else
                {
                    framesAfterEnd = 0;
                }

                // The first drop below the hard threshold (relative to maxSalGlobal) fixes the end
                // at the previous frame.
                if (expressionEndFrame == -1 && isBelowEndThreshold(frame, expressionEndThresh_Hard, -1f))
                {
                    expressionEndFrame = frame - 1;
                }

                // Stops once decoding is more than the margin past the end, or when no state
                // scored above -1 in this frame. && binds tighter than ||.
                if (expressionEndFrame != -1 && frame > expressionEndFrame + expressionEndSafetyMargin ||
                    bestScore < 0f)
                {
                    break;
                }

                frame++;
                frameId++;
                if (frameId == evaluationFrames.Length)
                {
                    frameId = 0;
                }
            }

            // After a qualified onset, the pitch curve is rebuilt from the best path at the last
            // decoded frame, up to the end frame if one was found.
            if (strongOnsetSearchDone_ && noteOnsetQualified_ && bestState != -1)
            {
                int midiStart = FretsAndActions.GetMidiOnString (welEvent.FretsAndActions, welEvaluator.tuning, stringId);
                backtrack(bestState, stateCount, bestMatchCache_NumberEvaluatedStates, bestMatch_NoteOnsetFrame, evaluationFrames, 
                    lagOffset, true, false, null);
                
                int lastCurveFrame = expressionEndFrame != -1 ?
                    Math.Min(expressionEndFrame, bestMatchCache_NumberEvaluatedStates) : bestMatchCache_NumberEvaluatedStates;
                for (int curveFrame = 0; curveFrame <= lastCurveFrame; curveFrame++)
                {
                    int lagIndex = pathLags[curveFrame] - lagOffset;

                    // Parabolic interpolation around the path's salience index gives a fractional
                    // peak position.
                    float pitchCurveValue = Drasaren.DSPUtilities.MathAPI.ParabolicInterpolation (
                        lagIndex,
                        evaluationFrames[(bestMatch_NoteOnsetFrame + curveFrame) % evaluationFrames.Length].sals, 
                        null);

                    // The offset from expectedLag, divided by 7, is added to the string's MIDI
                    // note. Example: an index of 34 with expectedLag 20 gives midiStart + 2.
                    pitchCurveMidi [curveFrame] = (pitchCurveValue - expectedLag) / 7f + midiStart;
                }

                // The final pitch is taken from the unsmoothed curve, before the filter below
                // runs.
                welEvent.expressions [stringId].finalPitchMidi = pitchCurveMidi [lastCurveFrame];

                // Normalised one-pole smoothing: the denominator is the sum of the weights used so
                // far, so early frames are not pulled toward 0. Example: frame 0 yields p0, frame
                // 1 yields (0.3 p1 + 0.21 p0) / 0.51.
                float sureMatchWeight = 0.7f;
                float numerator = 0.0f;
                float denominator = 0.0f;
                for (int curveFrame = 0; curveFrame <= lastCurveFrame; curveFrame++)
                {
                    numerator = (1f - sureMatchWeight) * pitchCurveMidi [curveFrame] + sureMatchWeight * numerator; // a very short IIR
                    denominator = 1f - sureMatchWeight + sureMatchWeight * denominator;
                    pitchCurveMidi [curveFrame] = numerator / denominator;
                }
            }

            // All available frames were used without passing the end margin: the interim state is
            // queued and the verdict waits for more frames, unless forceFinish applies in
            // duringMetering mode.
            if (frameId == nextEvaluationFrame)
            {
                if (expressionEndFrame == -1 || bestMatchCache_NumberEvaluatedStates <= expressionEndFrame + expressionEndSafetyMargin)
                {
                    if (!forceFinish || evalMode != EvaluationMode.duringMetering)
                    {
                        eventAccepted(welEvaluator, bendExpression);
                        return;
                    }
                }
            }

            // Without any release frame, the bend never reached its final pattern states.
            if (currentReleaseFrame == -1)
            {
                rejectUnsatisfactoryExpression (welEvaluator, welEvent, bendExpression, false, ExpressionRejectReason.expressionEndNotReached);
                return;
            }

            // From here on, the stored path is the one ending at the release frame; all later
            // checks read it.
            backtrack (releaseState, stateCount, currentReleaseFrame, bestMatch_NoteOnsetFrame, evaluationFrames, lagOffset, true, false, null);
            int ignored;
            int lastAnchorFrame = findStateFrameRange(masterMachine.stateIndexBeforeCopying [lastAnchorState],
                masterMachine, currentReleaseFrame, out ignored, out ignored, false);
            // Example: release frame 40, margin 8 and last anchor frame 20 give min(40, max(20,
            // 32)) = 32, which findExpressionEnd may shorten further.
            expressionEndFrame = Math.Min (currentReleaseFrame, Math.Max (lastAnchorFrame, currentReleaseFrame - expressionEndSafetyMargin));
            expressionEndFrame = findExpressionEnd (expressionEndFrame, expressionEndThresh_Hard);

            // Covers an onset check that was done and failed.
            if (strongOnsetSearchDone_ && !noteOnsetQualified_)
            {
                rejectUnsatisfactoryExpression (welEvaluator, welEvent, bendExpression, false, ExpressionRejectReason.noteOnsetNotFound);
                return;
            }
            // The last milestone must be on the path (frame not -1) and must not begin after the
            // end.
            if (lastAnchorFrame == -1 || lastAnchorFrame > expressionEndFrame)
            {
                rejectUnsatisfactoryExpression (welEvaluator, welEvent, bendExpression, false, ExpressionRejectReason.expressionEndNotReached);
                return;
            }

            int startFrame = 0;
            // Frame 0 is skipped in the mismatch check when the path's lags at frames 1 and 2 fit
            // the frame-0 state.
            if (isLagValidForState(pathStates[0], 1) && isLagValidForState(pathStates[0], 2))
            {
                startFrame = 1;
            }

            // The check range ends margin frames before the soft end, but never before the last
            // anchor frame.
            int checkEndFrame = findExpressionEnd (expressionEndFrame, expressionEndThresh_Soft);
            checkEndFrame = Math.Max (lastAnchorFrame, checkEndFrame - expressionEndSafetyMargin);

            // Chooses the release state's pre-copy index; releaseEndFrame is the last frame where
            // the path, once in that state, keeps lags valid for it.
            int releaseStateIndex = includeBendGoalTail && masterMachine.bendStates [stateCount - 1] == BendPhase.bendGoalTail ?
                masterMachine.numStatesBeforeCopyingWithoutTail : masterMachine.numStatesBeforeCopyingWithoutTail - 1;
            int releaseEndFrame;
            findStateFrameRange(releaseStateIndex, masterMachine, currentReleaseFrame, out ignored, out releaseEndFrame, false);

            // One frame after the release or below 95% of the maximum is tolerated. A second one
            // fails, as does a single one at frame 0, or one at the check end when that end
            // reaches the expression end, the release ends by then, or the following frame also
            // mismatches.
            int countOfMismatchedFrames = 0;
            for (frame = startFrame; frame <= checkEndFrame; frame++)
            {
                int currentEvaluationFrameId = (bestMatch_NoteOnsetFrame + frame) % evaluationFrames.Length;

                if (frame > releaseEndFrame || 
                    !_fJCTeeB (evaluationFrames [currentEvaluationFrameId].sals [pathLags [frame] - lagOffset], maxSals [frame]))
                {
                    countOfMismatchedFrames++;

                    if (countOfMismatchedFrames > 1 ||
                        (frame == startFrame && frame == 0 ||
                        frame == checkEndFrame && (checkEndFrame >= expressionEndFrame || releaseEndFrame <= checkEndFrame ||
                            !_fJCTeeB(evaluationFrames[(currentEvaluationFrameId + 1) % evaluationFrames.Length].sals[pathLags[frame + 1] - lagOffset],
                            maxSals[frame + 1]))))
                    {
                        ExpressionRejectReason rejectReason;
                        // Reports a broken pitch track while milestones are still missing, and
                        // trailing garbage once all are confirmed.
                        if (bendExpression.singleNoteAnchorPositionAlignedWithExpressionBeginningInMs < bendExpression.singleNoteUnambiguousExpressionDurationInFrames)
                        {
                            rejectReason = ExpressionRejectReason.pitchTrackBroken;
                        }
                        else
                        {
                            rejectReason = ExpressionRejectReason.garbageAfterExpressionEnd;
                        }

                        rejectUnsatisfactoryExpression (welEvaluator, welEvent, bendExpression, false, rejectReason);
                        return;
                    }
                }
                // Reaching the last anchor state on the path counts all milestones as confirmed.
                if (pathStates[frame] == lastAnchorState)
                {
                    bendExpression.singleNoteAnchorPositionAlignedWithExpressionBeginningInMs = bendExpression.singleNoteUnambiguousExpressionDurationInFrames;
                }
            }

            // A minimal time duration is guaranteed when detecting the end of a bend.
            if (releaseGoalDurationRequired > 1)
            {
                // Searches backward for the last releaseGoal state; machines without one skip the
                // duration check.
                int releaseGoalState = stateCount - 1;
                for (; releaseGoalState >= 0 && masterMachine.bendStates [releaseGoalState] != BendPhase.releaseGoal; releaseGoalState--)
                {
                }
                // _dDCPLaf looks up its own releaseGoal state and the frames the path spends there
                // up to expressionEndFrame.
                if (releaseGoalState >= 0 && masterMachine.bendStates [releaseGoalState] == BendPhase.releaseGoal &&
                    !_dDCPLaf (releaseGoalDurationRequired, BendPhase.releaseGoal, 
                        masterMachine, bestMatch_NoteOnsetFrame, expressionEndFrame, stateCount, lagOffset, evaluationFrames))
                {
                    rejectUnsatisfactoryExpression(welEvaluator, welEvent, bendExpression, false, ExpressionRejectReason.releaseDurationTooShort);
                    return;
                }
            }

            // All checks passed: the same routine records success with a score of 100.
            rejectUnsatisfactoryExpression (welEvaluator, welEvent, bendExpression, true, ExpressionRejectReason.none);
        }

        /// <summary>
        /// Finds the first machine state with the goal phase, locates the stretch of path frames
        /// that stays valid for it up to lastFrame, and returns true once requiredFrames
        /// consecutive frames there reach 95% of their maximum. Example: with 2 required, match,
        /// miss, match, match succeeds on the fourth frame.
        /// </summary>
        private bool _dDCPLaf (int requiredFrames, BendPhase goalState, 
            BendPatternInfo masterMachine, int onsetFrame, 
            int lastFrame, int stateCount, int lagOffset, SalienceFrame[] frames)
        {
            int stateSearched = 0;
            for (; stateSearched < stateCount &&
                masterMachine.bendStates [stateSearched] != goalState; stateSearched++)
            {
            }
            if (stateSearched == stateCount)
            {
                // state not found
                return false;
            }

            // Frame ranges are searched by pre-copy index; findStateFrameRange maps it back to the
            // first machine state with that index.
            int stateIndex = masterMachine.stateIndexBeforeCopying [stateSearched];
            int firstGoalFrame, lastGoalFrame;
            findStateFrameRange (stateIndex, masterMachine, lastFrame, out firstGoalFrame, out lastGoalFrame, true);

            if (firstGoalFrame == -1 || lastGoalFrame == -1)
            {
                return false;
            }
            // A frame under the 95% mark resets the run to zero.
            int bendGoalFramesConsecutive = 0;
            for (int goalFrame = firstGoalFrame; goalFrame <= lastGoalFrame; goalFrame++)
            {
                int goalFrameId = (onsetFrame + goalFrame) % frames.Length;
                if (_fJCTeeB (frames [goalFrameId].sals [pathLags [goalFrame] - lagOffset], maxSals [goalFrame]))
                {
                    bendGoalFramesConsecutive++;
                }
                else
                {
                    bendGoalFramesConsecutive = 0;
                }
                if (bendGoalFramesConsecutive == requiredFrames)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Maps a pre-copy index to the first machine state carrying it and finds the first path
        /// frame up to lastFrame in that state. From there it extends forward, and with toBegin
        /// also backward, while the path lag stays valid for that state. It returns that first
        /// frame, or -1; firstFrame stays -1 when toBegin is false.
        /// </summary>
        private int findStateFrameRange (int stateIdBeforeCopying, BendPatternInfo masterMachine, int lastFrame, out int firstFrame, out int endFrame,
            bool toBegin = true)
        {
            int stateCount = masterMachine.stateCount;
            int state = 0;
            for (; state < stateCount && masterMachine.stateIndexBeforeCopying [state] != stateIdBeforeCopying; state++)
            {
            }
            // A missing index is only logged.
            if (masterMachine.stateIndexBeforeCopying [state] != stateIdBeforeCopying)
            {
                Debug.LogError ("stateIdBeforeCopying=" + stateIdBeforeCopying + " not found.");
            }
            int min = 0;
            // First path frame in the state, scanning from frame 0.
            for (; min <= lastFrame && pathStates[min] != state; min++)
            {
            }
            int oldMin = -1;
            firstFrame = -1; 
            endFrame = -1; 
            if (pathStates[min] == state)
            {
                oldMin = min;
                if (toBegin)
                {
                    // Walks backward from the first frame in the state while the lags fit, so
                    // firstFrame can precede that frame.
                    for (; min >= 0 && isLagValidForState (state, min); min--)
                    {
                        firstFrame = min;
                    }
                }
                endFrame = oldMin; 
                min = oldMin + 1; 
                // endFrame starts at the first frame in the state and grows while the following
                // frames keep lags valid for it.
                for (; min <= lastFrame && isLagValidForState (state, min); min++)
                {
                    endFrame = min;
                }
            }
            return oldMin;
        }
        /// <summary>
        /// Determines if the lag on the path at the given frame is within the lag range of the state
        /// and that the steepness of the bend is in expected limits.
        /// </summary>
        private bool isLagValidForState (int state, int frame)
        {
            // Frame 0 is checked only against the lag window. Later frames also need a step from
            // the previous lag inside [minDiffLags, maxDiffLags]; for example, limits 0 to 2
            // reject a step from 10 to 13.
            return pathLags[frame] >= decodingChunks[state].minLagId &&
                pathLags[frame] <= decodingChunks[state].maxLagId &&
                (frame == 0 || (frame > 0 &&
                pathLags[frame] - pathLags[frame - 1] >= decodingChunks[state].minDiffLags &&
                !(pathLags[frame] - pathLags[frame - 1] > decodingChunks[state].maxDiffLags)));
        }

        /// <summary>
        /// Finishes the expression with 100 on success or 0 otherwise. On success the anchor count
        /// is set to the full milestone count. The reason's numeric value goes into the event's
        /// rejection counter, and the state is queued.
        /// </summary>
        private void rejectUnsatisfactoryExpression(WelEvaluator welEvaluator,
            EvaluatorEvent welEvent, ExpressionEvaluation expression, bool success, ExpressionRejectReason exExRejectReason)
        {
            float score = success ? 100f : 0f;
            if (success)
            {
                expression.singleNoteAnchorPositionAlignedWithExpressionBeginningInMs = expression.singleNoteUnambiguousExpressionDurationInFrames;
            }
            // The enum value is cast to byte, so this counter holds the rejection reason after a
            // verdict.
            welEvent.framesRejectedSinceSearchingForBestMatch = (byte)exExRejectReason;
            expression.SetEvaluationResult (score, exExRejectReason);
            eventAccepted(welEvaluator, expression);
        }
        /// <summary>
        /// Refreshes the shared state from the expression and queues it. Interim updates and final
        /// verdicts both pass through here.
        /// </summary>
        private void eventAccepted(WelEvaluator welEvaluator, ExpressionEvaluation expression)
        {
            bendEvaluationState.UpdateAfterEvaluation(expression);
            welEvaluator.eventQueue.QueueEvent (bendEvaluationState);
        }
    }
}
