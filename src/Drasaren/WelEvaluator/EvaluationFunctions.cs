/*
 * Scores one exercise event against the evaluator's ring buffer of SalienceFrame values.
 * EvaluateEvent chooses a time window from the mode and the event type.
 * FindFrameWithMaximumValueWithinTimeInterval then scans that window for the frame with the
 * largest feature value, using FindFirstFrameAfter to find where the window starts by walking back
 * from a frame. GetFrameDataProperty and GetSalienceChange compute the feature values that are
 * compared. All scans take evaluator.lastEvalFrameId as the newest frame and treat the slot after
 * it as the oldest, stopping there so a scan never wraps past the oldest frame; results come back
 * through the out parameters.
 */
using System;
using UnityEngine;

namespace Drasaren.WelEvaluator
{
    internal static class EvaluationFunctions
    {
        


        /// <summary>
        /// Returns true only in waitForNote mode for non-bend events, when a better frame exists in
        /// the tolerance window or a nonzero attempt is below the limit; other paths return false
        /// and set frameIndex and value.
        /// </summary>
        public static bool EvaluateEvent(out int frameIndex, out float value, int eventIndex, ExerciseEventType eventType, EvaluationMode mode, WelEvaluator evaluator, int attempt, out int frameShift, TimeSpan lookBackTime, PeakAndLevelFeature property, int propertyIndex = -1, float propertyParameter = -1f, int[] chordIndices = null)
        {
            SalienceFrame[] frames = evaluator.evaluationFrames;
            int currentIndex = evaluator.lastEvalFrameId;
            // The slot after the current one is the oldest frame in the ring buffer, so backward
            // and forward scans stop there.
            int stopIndex = (currentIndex + 1) % frames.Length;
            // These defaults, together with false, are what the error returns below hand back.
            frameIndex = -1;
            value = -1f;
            frameShift = 0;
            bool result = false;
            if ((mode != EvaluationMode.synchronisedWithSong) && (mode != EvaluationMode.waitForNote))
            {
                Debug.LogError("Unknown evaluation mode");
                return result;
            }
            if ((eventType != ExerciseEventType.singleNote)
                && (eventType != ExerciseEventType.singleNoteWithBend)
                && (eventType != ExerciseEventType.chord)
                && (eventType != ExerciseEventType.percussive))
            {
                Debug.LogError("Unknown ExerciseEventType.");
                return result;
            }
            
            // Early and late tolerances come per event from EvaluationSettings, so the window can
            // be asymmetric around the onset.
            TimeSpan earlyTolerance = EvaluationSettings.EarlyTolerance(evaluator.evalTimeTolerance, evaluator.evaluatorEvents, eventIndex);
            TimeSpan lateTolerance = EvaluationSettings.LateTolerance(evaluator.evalTimeTolerance, evaluator.evaluatorEvents, eventIndex);
            if (mode == EvaluationMode.synchronisedWithSong)
            {
                // Song-synchronised mode searches the event's onset window, starting the backward
                // walk at the newest frame; result stays false on this path.
                value = FindFrameWithMaximumValueWithinTimeInterval(out frameIndex, currentIndex, stopIndex, evaluator.evaluatorEvents[eventIndex].OnsetTime - earlyTolerance, evaluator.evaluatorEvents[eventIndex].OnsetTime + lateTolerance, frames, property, propertyIndex, propertyParameter, chordIndices);
            }
            else if ((mode == EvaluationMode.waitForNote) && (eventType != ExerciseEventType.singleNoteWithBend))
            {
                // Steps back waitForNoteLookBackFrames frames around the ring; adding frames.Length keeps the modulo
                // non-negative.
                int startIndex = (currentIndex - evaluator.waitForNoteLookBackFrames + frames.Length) % frames.Length;
                // For example, with 100 frames, currentIndex 3 and a look-back of 10 frames,
                // startIndex is 93. From there FindFirstFrameAfter walks a further lookBackTime
                // back to the earliest frame of the candidate note.
                frameIndex = FindFirstFrameAfter(startIndex, stopIndex, frames[startIndex].timeStamp - lookBackTime, frames);
                // The first frame's value is the baseline that the window search must beat.
                value = GetFrameDataProperty(property, frames, frameIndex, propertyIndex, propertyParameter, chordIndices);
                int bestIndex;
                // The tolerance window is centred on the first frame's own time, not on the
                // event's onset.
                float bestValue = FindFrameWithMaximumValueWithinTimeInterval(out bestIndex, frameIndex, stopIndex, frames[frameIndex].timeStamp - earlyTolerance, frames[frameIndex].timeStamp + lateTolerance, frames, property, propertyIndex, propertyParameter, chordIndices);
                // Distance forward from the first found frame to the best one, wrapped to 0 ..
                // frames.Length - 1.
                frameShift = (bestIndex - frameIndex + frames.Length) % frames.Length;
                // The sqrtEpsilon margin keeps float noise from moving the chosen frame to an
                // equal value.
                if (((value < (bestValue - MathConstants.sqrtEpsilon))) && ((frameShift >= 0) && (frameShift <= evaluator.waitForNoteLookBackFrames)))
                {
                    // For example, bestIndex 2 and frameIndex 95 in a 100-frame ring give
                    // frameShift 7, which is accepted when waitForNoteLookBackFrames is at least
                    // 7; only then does the best frame replace the baseline.
                    frameIndex = bestIndex;
                    value = bestValue;
                }
                // This is evaluated after the possible replacement, so the first test holds only
                // when a better frame lay further ahead than waitForNoteLookBackFrames. The second
                // test holds for attempts 1 up to waitForNoteMaxAttempts − 1.
                result = ((value < (bestValue - MathConstants.sqrtEpsilon) || ((mode == EvaluationMode.waitForNote) && (attempt != 0) && (attempt < WelEvaluator.waitForNoteMaxAttempts))));
            }
            else if ((mode == EvaluationMode.waitForNote) && (eventType == ExerciseEventType.singleNoteWithBend))
            {
                // Index of the frame before the current one, wrapping 0 to frames.Length − 1.
                int previousIndex = (currentIndex - 1 + frames.Length) % frames.Length;
                // Bends are searched around a point lying the larger of the tolerance and the
                // look-back time before the newest completed frame.
                TimeSpan referenceTime = frames[previousIndex].timeStamp - TimeExtensions.Max(evaluator.evalTimeTolerance, lookBackTime);
                // The bend window spans evalTimeTolerance on both sides of referenceTime, and
                // result stays false.
                value = FindFrameWithMaximumValueWithinTimeInterval(out frameIndex, currentIndex, stopIndex, referenceTime - evaluator.evalTimeTolerance, referenceTime + evaluator.evalTimeTolerance, frames, property, propertyIndex, propertyParameter, chordIndices);
            }
            return result;
        }

        /// <summary>
        /// Reads one feature of one frame. For nDiffSals, propertyIndex picks the pitch; for chord
        /// punches, propertyParameter is rounded to an int and handed to ChordPunch.Measure
        /// together with chordIndices and propertyIndex.
        /// </summary>
        public static float GetFrameDataProperty(PeakAndLevelFeature property, SalienceFrame[] frames, int frameIndex, int propertyIndex = -1, float propertyParameter = -1f, int[] chordIndices = null)
        {
            if (property == PeakAndLevelFeature.nDiffSals)
            {
                return frames[frameIndex].nDiffSals[propertyIndex];
            }
            if ((property == PeakAndLevelFeature.chordPunches) || (property == PeakAndLevelFeature.chordPunchesWithoutStrumSimultTolerance))
            {
                // Math.Round rounds halves to the even neighbour, so 2.5 becomes 2 and 3.5 becomes
                // 4.
                int parameter = (int)Math.Round(propertyParameter);
                bool useStrumTolerance = property == PeakAndLevelFeature.chordPunches;
                return ChordPunch.Measure(frames, frameIndex, parameter, chordIndices, propertyIndex, useStrumTolerance, false);
            }
            if (property == PeakAndLevelFeature.onsetStrength)
            {
                return frames[frameIndex].onsetStrength;
            }
            if (property == PeakAndLevelFeature.diffSals)
            {
                Debug.LogError("GetFrameDataProperty functionality to be defined for .diffSals field.");
                return 0f;
            }
            if (property == PeakAndLevelFeature.maxDiffSal)
            {
                return frames[frameIndex].maxDiffSal;
            }
            // Any property not matched above, nStepSals included, logs an error and yields 0.
            Debug.LogError("GetFrameDataProperty unknown FrameDataProperty.");
            return 0f;
        }

        /// <summary>
        /// Walks backwards from startIndex while frames are not earlier than earliestTime, stopping
        /// at stopIndex or at a frame with startsNewRecording set; returns the earliest frame visited, or
        /// startIndex if none qualified.
        /// </summary>
        public static int FindFirstFrameAfter(int startIndex, int stopIndex, TimeSpan earliestTime, SalienceFrame[] frames)
        {
            int index = startIndex;
            int firstIndex = startIndex;
            // Both stopIndex and a startsNewRecording frame end the walk without being taken, so a
            // walk started after a recording boundary returns no frame at or before it. Example:
            // frames at 1.02, 1.04 and 1.06 s sit in slots 6, 7 and 8; with startIndex 8 and
            // earliestTime 1.03 s the walk visits 8 and 7, stops at 6 and returns 7.
            while ((frames[index].timeStamp >= earliestTime) && ((index != stopIndex) && (!frames[index].startsNewRecording)))
            {
                firstIndex = index;
                index--;
                // Wraps from slot 0 to the last slot of the ring.
                if (index == -1)
                {
                    index = frames.Length - 1;
                }
            }
            return firstIndex;
        }

        /// <summary>
        /// Time between a frame and the slot before it in the ring; for slot 0 that is the last
        /// slot.
        /// </summary>
        private static TimeSpan GetFrameDuration(SalienceFrame[] frames, int frameIndex)
        {
            int previousIndex = (frameIndex - 1 + frames.Length) % frames.Length;
            return (frames[frameIndex].timeStamp - frames[previousIndex].timeStamp);
        }

        /// <summary>
        /// Returns the mean normalised salience of one pitch over count frames starting at
        /// frameIndex, minus the same mean over the count frames just before it, so a positive
        /// value means the pitch grew at this frame.
        /// </summary>
        private static float GetSalienceChange(SalienceFrame[] frames, int frameIndex, int pitchIndex)
        {
            // Frames covering notePointsEvalWindow plus one; e.g. a 0.1 s window with 0.02 s
            // frames gives 6.
            int count = 1 + Mathf.FloorToInt(EvaluationSettings.notePointsEvalWindow.ToSeconds() / GetFrameDuration(frames, frameIndex).ToSeconds());
            float followingSum = 0f;
            int index = frameIndex;
            for (int i = 0; i < count; i++)
            {
                // Following frames are normalised by that frame's maximum salience, as are
                // preceding frames below.
                followingSum += frames[index].sals[pitchIndex] / (frames[index].maxSal + MathConstants.sqrtEpsilon);
                index++;
                if (index == frames.Length)
                {
                    index = 0;
                }
            }
            float precedingSum = 0f;
            // The preceding window starts one slot back, so frameIndex itself is counted only in
            // the following window.
            index = frameIndex - 1;
            if (index < 0)
            {
                index = frames.Length - 1;
            }
            for (int i = 0; i < count; i++)
            {
                precedingSum += frames[index].sals[pitchIndex] / (frames[index].maxSal + MathConstants.sqrtEpsilon);
                index--;
                if (index < 0)
                {
                    index = frames.Length - 1;
                }
            }
            return followingSum / count - precedingSum / count;
        }
        

        /// <summary>
        /// Scans forward from the first frame at or after startTime until endTime or stopIndex,
        /// returning the largest property value and its frame; ties keep the earlier frame.
        /// maxValue starts at the first frame's value, so the result is never below it.
        /// </summary>
        public static float FindFrameWithMaximumValueWithinTimeInterval(out int maxFrameIndex, int startIndex, int stopIndex, TimeSpan startTime, TimeSpan endTime, SalienceFrame[] frames, PeakAndLevelFeature property, int propertyIndex = -1, float propertyParameter = -1f, int[] chordIndices = null)
        {
            // The scan starts at the earliest frame at or after startTime reachable by walking
            // back from startIndex, then moves forward.
            int index = FindFirstFrameAfter(startIndex, stopIndex, startTime, frames);
            maxFrameIndex = index;
            // -1 is returned only for a property that none of the branches handles, with
            // maxFrameIndex left at the start frame.
            float maxValue = -1f;
            if (property == PeakAndLevelFeature.nDiffSals)
            {
                maxValue = frames[index].nDiffSals[propertyIndex];
                // The end test reads the frame's time before the stopIndex test, so the scan ends
                // at the first frame past endTime and does not move past stopIndex.
                while ((frames[index].timeStamp <= endTime) && ((index != stopIndex)))
                {
                    float current = frames[index].nDiffSals[propertyIndex];
                    // The candidate also needs a share of the frame's maximum of at least
                    // propertyParameter.
                    float ratio = frames[index].nDiffSals[propertyIndex] / frames[index].maxDiffSal;
                    // For example, with propertyParameter 0.5, a frame with nDiffSals 0.3 and
                    // maxDiffSal 0.8 has ratio 0.375 and is skipped even if 0.3 beats the maximum.
                    // The seed value above is taken without this test.
                    if ((maxValue < current) && (ratio >= propertyParameter))
                    {
                        maxValue = current;
                        maxFrameIndex = index;
                    }
                    index++;
                    if (index == frames.Length)
                    {
                        index = 0;
                    }
                }
            }
            else if (property == PeakAndLevelFeature.nStepSals)
            {
                // For nStepSals, propertyIndex is the pitch passed to GetSalienceChange, which
                // reads 2 × count frames per candidate.
                maxValue = GetSalienceChange(frames, index, propertyIndex);
                while ((frames[index].timeStamp <= endTime) && ((index != stopIndex)))
                {
                    float current = GetSalienceChange(frames, index, propertyIndex);
                    if (maxValue < current)
                    {
                        maxValue = current;
                        maxFrameIndex = index;
                    }
                    index++;
                    if (index == frames.Length)
                    {
                        index = 0;
                    }
                }
            }
            else if ((property == PeakAndLevelFeature.chordPunches) || (property == PeakAndLevelFeature.chordPunchesWithoutStrumSimultTolerance))
            {
                // The strum tolerance is used only for chordPunches, not for the variant without
                // it.
                bool useStrumTolerance = property == PeakAndLevelFeature.chordPunches;
                maxValue = ChordPunch.Measure(frames, index, stopIndex, chordIndices, propertyIndex, useStrumTolerance, false);
                while ((frames[index].timeStamp <= endTime) && (index != stopIndex))
                {
                    float current = ChordPunch.Measure(frames, index, stopIndex, chordIndices, propertyIndex, useStrumTolerance, false);
                    if (maxValue < current)
                    {
                        maxValue = current;
                        maxFrameIndex = index;
                    }
                    index++;
                    if (index == frames.Length)
                    {
                        index = 0;
                    }
                }
            }
            else if (property == PeakAndLevelFeature.onsetStrength)
            {
                // onsetStrength and maxDiffSal below are one value per frame, so propertyIndex and
                // propertyParameter are not read.
                maxValue = frames[index].onsetStrength;
                while (frames[index].timeStamp <= endTime && (index != stopIndex))
                {
                    if (maxValue < frames[index].onsetStrength)
                    {
                        maxValue = frames[index].onsetStrength;
                        maxFrameIndex = index;
                    }
                    index++;
                    if (index == frames.Length)
                    {
                        index = 0;
                    }
                }
            }
            else if (property == PeakAndLevelFeature.maxDiffSal)
            {
                maxValue = frames[index].maxDiffSal;
                while (frames[index].timeStamp <= endTime && (index != stopIndex))
                {
                    if (maxValue < frames[index].maxDiffSal)
                    {
                        maxValue = frames[index].maxDiffSal;
                        maxFrameIndex = index;
                    }
                    index++;
                    if (index == frames.Length)
                    {
                        index = 0;
                    }
                }
            }
            else if (property == PeakAndLevelFeature.diffSals)
            {
                int firstPitch = propertyIndex;
                // For diffSals, propertyIndex and propertyParameter give an inclusive pitch range
                // whose maximum is compared per frame.
                int lastPitch = (int)propertyParameter;
                // The seed is only the first pitch's value, while each scanned frame uses the
                // maximum over the whole range; for a range of 3 to 5 with values 0.1, 0.4 and
                // 0.2, a frame scores 0.4.
                maxValue = frames[index].diffSals[firstPitch];
                while (frames[index].timeStamp <= endTime && (index != stopIndex))
                {
                    float[] diffSals = frames[index].diffSals;
                    float current = diffSals[firstPitch];
                    for (int i = firstPitch + 1; i <= lastPitch; i++)
                    {
                        if (current < diffSals[i])
                        {
                            current = diffSals[i];
                        }
                    }
                    if (maxValue < current)
                    {
                        maxValue = current;
                        maxFrameIndex = index;
                    }
                    index++;
                    if (index == frames.Length)
                    {
                        index = 0;
                    }
                }
            }
            else
            {
                // Unhandled properties log this error and return -1.
                Debug.LogError("Implement findFrameWithMaximumValueWithinTimeInterval for FrameDataProperty " + property + " here.");
            }
            return maxValue;
        }
    }
}
