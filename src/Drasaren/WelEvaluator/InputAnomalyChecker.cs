using System;

namespace Drasaren.WelEvaluator
{
    public class InputAnomalyChecker
    {
        readonly float sampleRate;
        
        const float ClippedSampleThreshold = 0.99f;
        /// <summary>
        /// Frames with fewer samples are never tested for clipping, though they still advance the
        /// sample counter.
        /// </summary>
        const int MinCheckFrameSize = 500;
        const float ClippedSampleRatio = 0.1f;
        const float MinClippingInterval = 0.5f; // seconds
        const float MaxClippingInterval = 5; // seconds

        /// <summary>
        /// Starting at int.MaxValue means the first clipped frame after startup is outside the 5 s
        /// window and does not report clipping.
        /// </summary>
        int samplesSinceClipping = int.MaxValue; // number of samples since the mic input clipped, max to prevent overflow checks

        public InputAnomalyChecker(float sampleRate)
        {
            this.sampleRate = sampleRate;
        }

        public bool MicInputIsClipping { get; private set; }

        public void CheckSignalForAnomalies(ArraySlice monoSum)
        {
            //on iOS this does not work (13/09/2013)
            if (PlatformDefines.IOS && !PlatformDefines.Editor)
                MicInputIsClipping = false;
            else
                if (monoSum.Count > 0)
                    MicInputIsClipping = CheckBufferClipping(monoSum);
        }

        bool CheckBufferClipping(ArraySlice input)
        {
            if (input.Data == null) return false;

            // count up number of samples since last time the input was clipped.
            // if last time the input was clipped more than five seconds ago, stop
            // incrementing the count to prevent any more unnecessary incrementing.
            if (samplesSinceClipping <= MaxClippingInterval * sampleRate)
                samplesSinceClipping += input.Count;

            // tune MinCheckFrameSize to improve performance and reliability
            // we need a specific minimum frame size to be able to detect the clipping pattern we need to find
            if (input.Count < MinCheckFrameSize) return false;

            // The clipped samples have such a large magnitude that they slam against the max for float (1.0).
            // however, the samples also contain a lot of noise. We only have to detect a small number of clipped
            // samples in each frame to keep us out of trouble.
            int clippedCount = 0;
            for (int i = input.Offset; i < input.EndIndex; i++)
                if (input.Data[i] > ClippedSampleThreshold) clippedCount++;
            // A frame counts as clipped when at least 5% of its samples exceed 0.99; e.g. 50 of
            // 1000.
            if (clippedCount < 0.05f*input.Count) return false;

            int samplesSinceLastClipping = samplesSinceClipping;
            samplesSinceClipping = 0;
            
            // if the interval between the clipping pattern is within a specific range
            // (0.5 seconds to 5.0 seconds), then we have detected an iOS mic clipping pattern.
            return samplesSinceLastClipping >= MinClippingInterval * sampleRate && samplesSinceLastClipping <= MaxClippingInterval * sampleRate;
        }
    }
}
