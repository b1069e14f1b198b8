/*
 * Stores one analysis frame of salience data and the statistics derived from it. Arrays are sized
 * once in the constructor, and Reset and CopyTo let frames be reused or duplicated without
 * reallocating. Update first takes mic levels, loudness and critical-band levels from a Salience
 * object. It then measures onset strength against the previous frame's band levels and hands over
 * to UpdateSalienceStats, which computes the peak and mean salience and the windowed difference
 * from a reference curve. IsEmpty tells unfilled frames apart by a sentinel timestamp.
 */
using System;
using UnityEngine;

namespace Drasaren.WelEvaluator
{
    internal class SalienceFrame
    {
        public TimeSpan timeStamp;
        public float[] noteSals;
        public float[] rawNoteSals;
        public float[] sals;
        public float[] rawSals;
        public float[] diffSals;
        public float[] nDiffSals;
        public float meanSal;
        public float maxSal;
        public int maxSalId;
        public float maxDiffSal;
        public float rmsMicTotal;
        public float rmsMicMinusCrosstalk;
        public float micStdCubeRoot;
        public float micStdCubeRootAfterCT;
        public float[] criticalBandCompressedLevelsAfterCrosstalk;
        public float loudness;
        public float onsetStrength;
        public int pitchCurveSalienceIndex;
        /// <summary>The first frame after the input (re)started: searches back in time stop here.</summary>
        public bool startsNewRecording;
        /// <summary>
        /// Optional extra data; CopyTo gives the target a separate instance rather than sharing
        /// this one.
        /// </summary>
        public EvaluationFrameDevData devData;

        public SalienceFrame(int noteCount, int salienceBinCount, int criticalBandCount)
        {
            // ResetValues sets the sentinel timestamp, so a new frame reports IsEmpty until
            // timeStamp is assigned.
            ResetValues();
            AllocateArrays(noteCount, salienceBinCount, criticalBandCount);
        }

        public bool IsEmpty
        {
            get
            {
                // Any frame whose timestamp equals the -100 s sentinel counts as empty, even if
                // its arrays hold data.
                return timeStamp == EmptyTimeStamp;
            }
        }

        public void Reset()
        {
            // Unlike ResetValues alone, this also clears the arrays and drops devData, so a reused
            // frame carries nothing over.
            ResetValues();
            ClearArrays();
            devData = null;
        }

        /// <summary>
        /// Resets only the scalar fields and leaves array contents untouched.
        /// </summary>
        public void ResetValues()
        {
            timeStamp = EmptyTimeStamp;
            meanSal = 0f;
            maxSal = 0f;
            maxSalId = 0;
            maxDiffSal = 0f;
            rmsMicTotal = 0f;
            rmsMicMinusCrosstalk = 0f;
            micStdCubeRoot = 0f;
            micStdCubeRootAfterCT = 0f;
            loudness = 0f;
            onsetStrength = 0f;
            pitchCurveSalienceIndex = 0;
            startsNewRecording = false;
        }

        void AllocateArrays(int noteCount,int salienceBinCount, int criticalBandCount)
        {
            noteSals = new float[noteCount];
            rawNoteSals = new float[noteCount];
            nDiffSals = new float[noteCount];
            sals = new float[salienceBinCount];
            rawSals = new float[salienceBinCount];
            diffSals = new float[salienceBinCount];
            criticalBandCompressedLevelsAfterCrosstalk = new float[criticalBandCount];
        }

        void ClearArrays()
        {
            VectorToolsAPI.VectorAPI.FillWithValue(noteSals, 1, 0f);
            VectorToolsAPI.VectorAPI.FillWithValue(nDiffSals, 1, 0f);
            VectorToolsAPI.VectorAPI.FillWithValue(rawNoteSals, 1, 0f);
            VectorToolsAPI.VectorAPI.FillWithValue(sals, 1, 0f);
            VectorToolsAPI.VectorAPI.FillWithValue(rawSals, 1, 0f);
            VectorToolsAPI.VectorAPI.FillWithValue(diffSals, 1, 0f);
            VectorToolsAPI.VectorAPI.FillWithValue(criticalBandCompressedLevelsAfterCrosstalk, 1, 0f);
        }

        public void CopyTo(SalienceFrame target)
        {
            // Array.Copy uses the source lengths, so the target's arrays must be at least as long,
            // as they are when both frames were built with the same counts.
            Array.Copy(noteSals, target.noteSals, noteSals.Length);
            Array.Copy(rawNoteSals, target.rawNoteSals, rawNoteSals.Length);
            Array.Copy(sals, target.sals, sals.Length);
            Array.Copy(rawSals, target.rawSals, rawSals.Length);
            Array.Copy(diffSals, target.diffSals, diffSals.Length);
            Array.Copy(nDiffSals, target.nDiffSals, nDiffSals.Length);
            Array.Copy(criticalBandCompressedLevelsAfterCrosstalk, target.criticalBandCompressedLevelsAfterCrosstalk, criticalBandCompressedLevelsAfterCrosstalk.Length);
            target.timeStamp = timeStamp;
            target.maxSal = maxSal;
            target.meanSal = meanSal;
            target.maxSalId = maxSalId;
            target.maxDiffSal = maxDiffSal;
            target.rmsMicTotal = rmsMicTotal;
            target.rmsMicMinusCrosstalk = rmsMicMinusCrosstalk;
            target.micStdCubeRoot = micStdCubeRoot;
            target.micStdCubeRootAfterCT = micStdCubeRootAfterCT;
            target.loudness = loudness;
            target.onsetStrength = onsetStrength;
            target.pitchCurveSalienceIndex = pitchCurveSalienceIndex;
            target.startsNewRecording = startsNewRecording;
            // The target's previous devData is discarded, and a new copy is attached only when
            // this frame has devData.
            target.devData = null;
            if (devData != null)
            {
                EvaluationFrameDevData copyDevData = new EvaluationFrameDevData();
                devData.CopyTo(copyDevData);
                target.devData = copyDevData;
            }
        }

        public void Update(Salience salience, float rmsTotal, float rmsMinusCrosstalk, float micStdAfterCrosstalk, SalienceFrame previousFrame, float[] salienceValues, float[] referenceSalienceValues, int diffRadius, int diffExtraWidth, int lowestNote, int rangeStartNote, int rangeNoteCount, int binsPerNote)
        {
            // Raises the value to about the 1/6 power; for example, 64 gives about 2.
            micStdCubeRootAfterCT = Mathf.Pow(micStdAfterCrosstalk, 0.1667f);
            rmsMicTotal = rmsTotal;
            rmsMicMinusCrosstalk = rmsMinusCrosstalk;
            loudness = salience.getLoudnessEstimate();
            // Writes into this frame's own band array; if previousFrame were this same object,
            // every increase below would be zero.
            salience.getCriticalBandCompressedLevels(ref criticalBandCompressedLevelsAfterCrosstalk);
            onsetStrength = 0f;
            for (int i = 0; i < criticalBandCompressedLevelsAfterCrosstalk.Length; i++)
            {
                // Only rises in level count toward the onset; for example, bands going 0.5→0.8 and
                // 0.6→0.4 contribute 0.3 + 0 = 0.3. previousFrame needs at least as many bands.
                float increase = criticalBandCompressedLevelsAfterCrosstalk[i] - previousFrame.criticalBandCompressedLevelsAfterCrosstalk[i];
                if (increase < 0f)
                {
                    increase = 0f;
                }
                onsetStrength += increase;
            }
            // The summed rise is scaled by the root value from above, so a zero
            // micStdAfterCrosstalk makes the divisor zero.
            onsetStrength /= micStdCubeRootAfterCT;
            UpdateSalienceStats(salienceValues, referenceSalienceValues, diffRadius, diffExtraWidth, lowestNote, rangeStartNote, rangeNoteCount, binsPerNote);
        }

        public void UpdateSalienceStats(float[] salienceValues, float[] referenceSalienceValues, int diffRadius, int diffExtraWidth, int lowestNote, int rangeStartNote, int rangeNoteCount, int binsPerNote)
        {
            // Converts the note range into a bin range; for example, lowestNote 36, rangeStartNote
            // 48, 24 notes and 3 bins per note give bins 36 through 107.
            int bins = rangeNoteCount * binsPerNote;
            int rangeStart = (rangeStartNote - lowestNote) * binsPerNote;
            // Because the peaks start at 0, non-positive values never win, and maxSalId stays 0
            // when no bin is positive.
            int maxSalId = 0;
            float maxSal = 0f;
            // Bins below the range count toward the overall peak but not toward the mean.
            for (int i = 0; i < rangeStart; i++)
            {
                if (maxSal < salienceValues[i])
                {
                    maxSal = salienceValues[i];
                    maxSalId = i;
                }
                this.sals[i] = salienceValues[i];
            }
            float meanSal = 0f;
            float rangeMax = 0f;
            int rangeMaxId = 0;
            // Inside the range the mean is accumulated and the in-range peak is tracked
            // separately.
            for (int j = rangeStart; j < bins + rangeStart; j++)
            {
                meanSal += salienceValues[j];
                if (rangeMax < salienceValues[j])
                {
                    rangeMax = salienceValues[j];
                    rangeMaxId = j;
                }
                this.sals[j] = salienceValues[j];
            }
            // Merges the in-range peak into the overall peak; the earlier bin wins a tie.
            if (maxSal < rangeMax)
            {
                maxSal = rangeMax;
                maxSalId = rangeMaxId;
            }
            // Bins above the range, like those below, only feed the overall peak; sals must be at
            // least as long as salienceValues.
            for (int k = bins + rangeStart; k < salienceValues.Length; k++)
            {
                if (maxSal < salienceValues[k])
                {
                    maxSal = salienceValues[k];
                    maxSalId = k;
                }
                this.sals[k] = salienceValues[k];
            }
            // The mean covers only the range bins; with rangeNoteCount 0 this is 0/0 and yields
            // NaN.
            meanSal /= ((float)bins);
            // A range with no positive value stores 0.1 instead of 0 as its peak.
            if (rangeMax == 0f)
            {
                rangeMax = 0.1f;
            }
            this.meanSal = meanSal;
            // The stored maxSal is the in-range peak, while maxSalId is the index of the peak over
            // all bins.
            this.maxSal = rangeMax;
            this.maxSalId = maxSalId;
            float maxDiff = 0f;
            for (int m = 0; m < salienceValues.Length; m++)
            {
                // The window reaches diffRadius to the left and diffRadius + diffExtraWidth to the
                // right, clamped to the array; for example, m = 2 with radius 3 and extra width 1
                // scans bins 0 through 6.
                int index = m - diffRadius;
                if (index < 0)
                {
                    index = 0;
                }
                int windowEnd = m + diffRadius + diffExtraWidth;
                if (windowEnd >= salienceValues.Length)
                {
                    windowEnd = salienceValues.Length - 1;
                }
                float windowMaxSal = 0f;
                float windowMaxReference = 0f;
                // referenceSalienceValues must be at least as long as salienceValues because the
                // same indices are read from both.
                for (int n = index; n <= windowEnd; n++)
                {
                    if (windowMaxSal < salienceValues[n])
                    {
                        windowMaxSal = salienceValues[n];
                    }
                    if (windowMaxReference < referenceSalienceValues[n])
                    {
                        windowMaxReference = referenceSalienceValues[n];
                    }
                }
                // A positive value means the current frame peaks above the reference near this
                // bin.
                float diff = windowMaxSal - windowMaxReference;
                diffSals[m] = diff;
                if (maxDiff < diff)
                {
                    maxDiff = windowMaxSal - windowMaxReference;
                }
            }
            // maxDiffSal stays 0 when no window exceeds the reference.
            maxDiffSal = maxDiff;
        }

        /// <summary>
        /// Sentinel timestamp that ResetValues assigns and IsEmpty compares against.
        /// </summary>
        private static TimeSpan EmptyTimeStamp = TimeSpan.FromSeconds(-100.0);
    }
}
