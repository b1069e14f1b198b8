/*
 * Scores one percussion event of an exercise as accepted or rejected and records the outcome on
 * the evaluator's event. Evaluate dispatches on input type: the MIDI path accepts from the press
 * indexes the evaluator returns, while the audio path measures features over the ring buffer of
 * salience frames and checks them against four thresholds. Those features are peak loudness, a
 * decay ratio, the share of mic level left after crosstalk, and a punchyness figure from a
 * smoothed 40-bin salience window. Scratch arrays are instance fields reused across calls, so one
 * instance should run one evaluation at a time.
 */
using System;
using UnityEngine;

namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// Evaluates percussion from MIDI or microphone input
    /// </summary>
    internal class MidiPercEvaluator
    {
        #region variables

        /// <summary>
        /// Six-slot buffer that GetEventPressEvalIndexes fills; only the first entry is read here,
        /// as the accepted event's progress time.
        /// </summary>
        private TimeSpan[] tmpTimes = new TimeSpan[6];
        /// <summary>
        /// Salience summed per bin over the evaluation window; always 40 bins once allocated.
        /// </summary>
        private float[] tmpWin;
        /// <summary>
        /// Padded work buffers for LowPassFilter, reallocated only when the padded length changes.
        /// </summary>
        private float[] tmpConvresult;
        private float[] tmpConvvec;
        private float[] tmpConvTotal;
        /// <summary>
        /// Smoothed copy of tmpWin written by LowPassFilter through ref, so it is reallocated only
        /// when its length differs.
        /// </summary>
        private float[] avgSals;

        #endregion

        public MidiPercEvaluator ()
        {
        }

        /// <summary>
        /// Evaluates percussion with input type 1 or 2
        /// </summary>
        public
        void Evaluate (int eventIdx,
            EvaluationMode mode, UserInputType userInputType,
            ref int oldMinPtEventIdx,
            WelEvaluator evaluator)
        {
            EvaluatorEvent evaluatorEvent = evaluator.evaluatorEvents [eventIdx];
            // Progress is cleared before dispatch; only the accept branches below set it again.
            evaluatorEvent.SetEventProgress (false);

            if (userInputType == UserInputType.MIDI)
            {
                MidiPercEvalInputTypeMidi (eventIdx, mode, ref oldMinPtEventIdx, evaluator);
            } else if (userInputType == UserInputType.Audio)
            {
                EvaluateMicInputType2 (eventIdx, mode, ref oldMinPtEventIdx, evaluator);
            } else
            {
                UnityEngine.Debug.LogError ("Unknown userInputType " + userInputType);
            }
        }

        private void MidiPercEvalInputTypeMidi (
            int eventIdx,
            EvaluationMode mode,
            ref int oldMinPtEventIdx,
            WelEvaluator evaluator)
        {
            EvaluatorEvent evaluatorEvent = evaluator.evaluatorEvents [eventIdx];
            int startIdx, endIdx, idx;

            evaluator.GetEventPressEvalIndexes (
                out startIdx,
                out endIdx,
                out idx,
                evaluatorEvent.startTime,
                tmpTimes,
                evaluatorEvent,
                mode);

            // Accepts when the two returned indexes sum to at least one; for example, startIdx 0
            // and endIdx 0 rejects.
            if (endIdx + startIdx >= 1)
            {
                evaluatorEvent.progress = tmpTimes [0];
                evaluatorEvent.score = 100;
                evaluatorEvent.reasonCode = 0;
                evaluatorEvent.reason = ExEventRejectReason.none;
                evaluatorEvent.loudness = 1.0f;
                // On acceptance the caller's index is reset to 0; on rejection it is left
                // unchanged.
                oldMinPtEventIdx = 0;
            } else
            {
                var reason = ExEventRejectReason.punch;
                evaluatorEvent.reasonCode = (byte)reason;
                evaluatorEvent.reason = reason;
            }
            evaluatorEvent.LogInfo (false);
        }

        private void EvaluateMicInputType2 (
            int eventIdx,
            EvaluationMode mode,
            ref int oldMinPtEventIdx,
            WelEvaluator evaluator)
        {
            EvaluatorEvent evaluatorEvent = evaluator.evaluatorEvents [eventIdx];

            int minIdx, idx;
            float peakLoudness, decayRate, punchyness, micLevelAfterCrosstalk;
            bool gotPercError;
            ExerciseEvalInputType2 (
                out minIdx,
                out peakLoudness,
                out decayRate,
                out punchyness, out micLevelAfterCrosstalk,
                out gotPercError,
                eventIdx, mode, oldMinPtEventIdx,
                out idx, evaluator);

            // This means percussion is easier since it allows for missing emitted percussion
            bool forceApproveIfNoPercError = false;
            // Threshold slots are fixed by position: 0 loudness, 1 decay, 2 punchyness, 3 mic
            // level after crosstalk.
            float PRCLOUDTHRESH = EvaluatorThresholds.percussionThreshs[0]; 
            float PRCDECAYTHRESH = EvaluatorThresholds.percussionThreshs[1];
            float PRCPUNCHYNESSTHRESH = EvaluatorThresholds.percussionThreshs[2];
            float micLevelMinusCrosstalkThreshold = EvaluatorThresholds.percussionThreshs[3];

            evaluatorEvent.micLevelAfterCrosstalk = micLevelAfterCrosstalk;

            // Acceptance needs every feature to pass and no error from EvaluateEvent; loudness,
            // decay and punchyness pass at equality, but the crosstalk level must be strictly
            // greater.
            if ((forceApproveIfNoPercError
				|| (peakLoudness >= PRCLOUDTHRESH
                && decayRate >= PRCDECAYTHRESH 
                && punchyness >= PRCPUNCHYNESSTHRESH
                && micLevelAfterCrosstalk > micLevelMinusCrosstalkThreshold
				&& !gotPercError)))
            {
                // minIdx is the start frame chosen by EvaluateEvent, so progress is that frame's
                // time stamp.
                evaluatorEvent.progress = evaluator.timePoints[minIdx].timeStamp;
                evaluatorEvent.score = 100;
                evaluatorEvent.loudness = peakLoudness;
                // Unlike the MIDI path, the caller's index is reset only when EvaluateEvent
                // returned idx 0.
                if (idx == 0)
                {
                    oldMinPtEventIdx = 0;
                }
                evaluatorEvent.reasonCode = 0;
                evaluatorEvent.reason = ExEventRejectReason.none;
            } 
            else
            {
                ExEventRejectReason rejectReason;
                // Reasons are checked in a fixed priority, so a quiet hit reports punch even if
                // other features also fail.
                if (peakLoudness < PRCLOUDTHRESH)
                {
                    rejectReason = ExEventRejectReason.punch;
                } else if (micLevelAfterCrosstalk <= micLevelMinusCrosstalkThreshold)
                {
                    rejectReason = ExEventRejectReason.micLevelAfterCrosstalk;
                } else if (decayRate < PRCDECAYTHRESH)
                {
                    rejectReason = ExEventRejectReason.decayRate;
                } else if (punchyness < PRCPUNCHYNESSTHRESH)
                {
                    // Low punchyness is reported under the tonality reason.
                    rejectReason = ExEventRejectReason.tonality;
                }
                else
                {
                    // Reached when every threshold passes but gotPercError is true.
                    rejectReason = ExEventRejectReason.unClassified;
                }

                evaluatorEvent.reasonCode = (byte)rejectReason; 
                evaluatorEvent.reason = rejectReason;
            }
            evaluatorEvent.LogInfo (false);
        }

        /// <summary>
        /// In ExerciseEvalInputType2, punchyness, loudness, decay, and tone loudness
        /// are evaluated for percussion.
        /// </summary>
        public void ExerciseEvalInputType2(out int startIdx, out float peakLoudness,
            out float decayRate, out float punchyness,
            out float micLevelMinusNmicAtTimes, out bool gotPercError, int eventIdx, EvaluationMode mode,
            int oldMinPtEventIdx, out int idx, WelEvaluator evaluator)
        {
            SalienceFrame[] timePoints = evaluator.timePoints;
            int endIdx = evaluator.endIdx;
            // Slot just after the newest frame in the ring buffer; for example, with 100 frames
            // and endIdx 99 it is 0, and both scan loops stop there.
            int numTimeIdx = (endIdx + 1) % timePoints.Length;

            // RETURN: gotPercError
            gotPercError = EvaluationFunctions.EvaluateEvent (out startIdx, out peakLoudness, eventIdx,
                ExerciseEventType.percussive, mode, evaluator, oldMinPtEventIdx, out idx,
                EvaluationSettings.percussionPointsEvalWindow,
                PeakAndLevelFeature.onsetStrength, -1, -1f, null);


            // Seeded with the start frame's loudness, so maxLoudness is never below it.
            float maxLoudness = timePoints[startIdx].loudness;

            float microLevelToCrosstalkMax = -1f;
            micLevelMinusNmicAtTimes = 0f;
            int count = 0;
            int tempStartIdx = startIdx;
            int numTimes = 0;

            // Visits at most 8 frames from startIdx that lie within the window and before
            // numTimeIdx, wrapping at the buffer end.
            while (timePoints[tempStartIdx].timeStamp <= timePoints[startIdx].timeStamp + EvaluationSettings.percussionPointsEvalWindow
                && tempStartIdx != numTimeIdx
                && numTimes < 8)
            {

                if (maxLoudness < timePoints[tempStartIdx].loudness)
                {
                    // Only the first four frames can raise the peak.
                    if (numTimes < 4)
                    {
                        maxLoudness = timePoints[tempStartIdx].loudness;
                    }
                }

                // Frames four to seven track the minimum loudness, seeded at frame four; for
                // loudness 10,12,9,8 then 6,4,5,3 the peak is 12, the minimum 3, and decayRate 4.
                // If the loop ends before frame four the value stays -1 and decayRate comes out
                // negative.
                if ((microLevelToCrosstalkMax > timePoints[tempStartIdx].loudness) ||  numTimes == 4)
                {
                    if (numTimes >= 4)
                        microLevelToCrosstalkMax = timePoints[tempStartIdx].loudness;
                }

                // how large is mic input relative to loudness of other played events?
                if (numTimes < 4)
                {
                    // Ratio of crosstalk-free mic level to total mic level, summed over the first
                    // four frames; sqrtEpsilon keeps a silent frame from dividing by zero.
                    micLevelMinusNmicAtTimes += timePoints[tempStartIdx].rmsMicMinusCrosstalk / (timePoints[tempStartIdx].rmsMicTotal + MathConstants.sqrtEpsilon);
                    count++;
                }

                numTimes++;
                tempStartIdx++;
                if (tempStartIdx == timePoints.Length) 
                    tempStartIdx = 0;
            }


            decayRate = maxLoudness / (microLevelToCrosstalkMax + MathConstants.sqrtEpsilon);
            // Averages those ratios; for 0.8, 0.6, 0.7 and 0.5 this gives 0.65.
            micLevelMinusNmicAtTimes = micLevelMinusNmicAtTimes / count;

            // Window into noteSals offset by the task index; for globalTaskIndex 10, bins 29 to 68
            // are read, so noteSals must cover idxLo plus 39.
            int idxLo = 39 - evaluator.globalTaskIndex;
            if (tmpWin == null || tmpWin.Length != 40)
                tmpWin = new float[40];

            for (int loIdx = 0;
                 loIdx < 40;
                 loIdx++)
            {
                tmpWin [loIdx] = 0;
            }

            tempStartIdx = startIdx;
            // Unlike the feature loop, this sum has no eight-frame cap and covers every frame in
            // the window.
            while (timePoints[tempStartIdx].timeStamp <= timePoints[startIdx].timeStamp + EvaluationSettings.percussionPointsEvalWindow
                   && tempStartIdx != numTimeIdx)
            {
                // Sum up noteSals overlapping to given percussion measurement
                for (int loIdx = 0;
                     loIdx < 40;
                     loIdx++)
                {
                    tmpWin[loIdx] += timePoints[tempStartIdx].noteSals[loIdx + idxLo];
                }


                tempStartIdx++;
                if (tempStartIdx == timePoints.Length) 
                    tempStartIdx = 0;
            }

            int szLoPassFilt = 5;
            int numLoPassFilt = 3;


            // Three passes of a 5-wide box filter over all 40 bins give a local average per bin.
            LowPassFilter(tmpWin, 0, tmpWin.Length - 1, ref avgSals, szLoPassFilt, numLoPassFilt);

            // punchyness is a measure of the ratio between max of local peak stored in
            // loWin and the max of individual components of local loWin
            float absDiffMax = 0f;
            float relSalMax = 0f;

            // Only bins above their local average count toward absDiffMax, since it starts at 0.
            for (int i = 0; i < tmpWin.Length; i++)
            {
                float tmpValue = tmpWin[i] - avgSals[i];
                absDiffMax = absDiffMax < tmpValue ? tmpValue : absDiffMax;
                relSalMax = relSalMax < tmpWin[i] ? tmpWin[i] : relSalMax;
            }

            // A narrow peak lowers the value: peak 10 over an average of 2 gives 1 - 8/10 = 0.2,
            // while an all-zero window gives 1.
            punchyness = 1.0f - absDiffMax / (relSalMax + MathConstants.sqrtEpsilon);
        }



        private
        void LowPassFilter(float[] inSig,
            int beginIndex, int endIndex,
            ref float[] res,
            int convLen, int numConvMove)
        {
            // Only logs; the method still runs with the given arguments.
            if (convLen % 2 != 1)
            {
                Debug.LogError("Use odd convLen");
            }

            if (endIndex >= inSig.Length || beginIndex < 0 || beginIndex > endIndex)
            {
                Debug.LogError("begIndex or endIndex is illegal.");
            }

            // For the call above, len is 40, halfConvLen 2 and prePostLen 6, so the buffers hold
            // 52 entries.
            int len = endIndex - beginIndex + 1;
            int halfConvLen = (convLen - 1) / 2;
            // Each pass spreads values by halfConvLen, so padding of halfConvLen per pass on each
            // side keeps the spread off the unfiltered edge slots.
            int prePostLen = halfConvLen * numConvMove;

            if (tmpConvresult == null || tmpConvresult.Length != 2 * prePostLen + len)
            {// only allocate these vectors if not done before and size is differ
                tmpConvresult = new float[2 * prePostLen + len];
                tmpConvvec = new float[2 * prePostLen + len];
                tmpConvTotal = new float[2 * prePostLen + len];
            }

            for (int i = 0; i < len; i++)
            {
                tmpConvresult[prePostLen + i] = inSig[beginIndex + i]; // copy interesting part to long Conv vector
                // Marks real samples with 1 so the same filtering yields how much real data fed
                // each output.
                tmpConvTotal[prePostLen + i] = 1;               // vector for local average 
            }

            for (int i = 0; i < prePostLen; i++)
            {
                tmpConvresult[i] = 0; // fill up missing values at the beginning
                tmpConvTotal[i] = 0;

                tmpConvresult[prePostLen + len + i] = 0; // fill up missing values at the end
                tmpConvTotal[prePostLen + len + i] = 0;
            }

            for (int k = 0; k < numConvMove; k++)
            {
                // Prefix sums let each window sum be one subtraction: vec[i+h] - vec[i-h-1] covers
                // result[i-h..i+h].
                tmpConvvec[0] = tmpConvresult[0];
                for (int i = 1; i < tmpConvresult.Length; i++)
                {
                    tmpConvvec[i] = tmpConvvec[i - 1] + tmpConvresult[i];
                }
                // Writing in place is sound because the sums are read from tmpConvvec, not
                // tmpConvresult; edge slots outside this range keep their previous values.
                for (int i = 1 + halfConvLen; i < tmpConvresult.Length - halfConvLen; i++)
                {
                    tmpConvresult[i] = tmpConvvec[i + halfConvLen] - tmpConvvec[i - halfConvLen - 1];
                }
                // redo for the local average vector
                tmpConvvec[0] = tmpConvTotal[0];
                for (int i = 1; i < tmpConvTotal.Length; i++)
                {
                    tmpConvvec[i] = tmpConvvec[i - 1] + tmpConvTotal[i];
                }
                for (int i = 1 + halfConvLen; i < tmpConvTotal.Length - halfConvLen; i++)
                {
                    tmpConvTotal[i] = tmpConvvec[i + halfConvLen] - tmpConvvec[i - halfConvLen - 1];
                }
            }

            if (res == null || res.Length != len) 
                res = new float[len];

            for (int i = 0; i < res.Length; i++)
            {
                // Dividing by the filtered mask turns sums into averages that ignore padding; for
                // example, after one pass the first real sample averages 3 values, not 5 with
                // zeros.
                res[i] = tmpConvresult[i + prePostLen] / tmpConvTotal[i + prePostLen];
            }
        }
    }
}
