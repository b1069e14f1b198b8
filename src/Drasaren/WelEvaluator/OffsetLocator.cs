/*
 * Estimates a per-channel offset in two ways and chooses between them. Callers fill the public
 * fineTuningInputBuffer and call AccumulateInputBuffer to add its normalised profile to a
 * per-channel histogram. UpdateSequence keeps a running mean of reported offsets per channel, and
 * its previousChannel and previousOffset fields are shared across all channels. GetOffset returns
 * that mean when the sequence is confirmed and has switched channel, and otherwise returns the
 * offset of the histogram peak. Reset clears both kinds of state.
 */
using Drasaren.WelEvaluator;

using UnityEngine;



namespace Drasaren.WelEvaluator
{
    internal class OffsetLocator
    {

        private int channelCount;
        private int windowLength;
        /// <summary>
        /// Indexed [position, channel]; each column sums weighted buffer profiles for one channel.
        /// </summary>
        private float[,] histogram;
        private int[] onsetCounts;
        private int[] offsetCounts;
        private const float neighbourTolerance = 0.33f;

        // These describe the state of an interval sequence that is stored for each channel.
        private float[] sequenceMeans;
        private bool[] sequenceConfirmed;
        private bool[] sequenceSwitchedChannel;
        private int[] sequenceLengths;
        private int[] sequenceAcceptedCounts;
        private int[] sequenceMisses;
        private int previousChannel = -1;
        private const int minimumAcceptedCount = 3;

        private const float sequenceTolerance = 0.33f;
        private float previousOffset = 0f;


        public float[] fineTuningInputBuffer;



        public OffsetLocator(int length, int channels)
        {
            channelCount = channels; windowLength = length;
           
            histogram = new float[windowLength, channelCount];
            onsetCounts = new int[channelCount]; offsetCounts = new int[channelCount]; ClearHistogram();


            // Two extra slots on each side of the window; their size sets margin to 2 in
            // AccumulateInputBuffer.
            fineTuningInputBuffer = new float[windowLength + 4];
            sequenceMeans = new float[channelCount];

            sequenceConfirmed = new bool[channelCount];
            sequenceSwitchedChannel = new bool[channelCount];
            sequenceLengths = new int[channelCount];
            sequenceAcceptedCounts = new int[channelCount];
            sequenceMisses = new int[channelCount];

            for (int channel = 0; channel < channelCount; channel++)
            {
                ResetSequence(channel);
            }
        }


        private void ClearHistogram()
        {
            for (int channel = 0; channel < channelCount; channel++)
            {
                onsetCounts[channel] = 0;
                offsetCounts[channel] = 0;

                for (int position = 0; position < windowLength; position++)
                {
                    histogram[position, channel] = 0f;
                }
            }
        }


        internal void ClearInputBuffer()
        {
            for (int i = 0; i < fineTuningInputBuffer.Length; i++)
            {
                fineTuningInputBuffer[i] = 0f;
            }
        }

        /// <summary>
        /// Adds the buffer only if its peak is positive, exceeds 0.9 (onset) or 0.33 (offset) of
        /// referenceLevel, activity exceeds 0.5, and the peak lies inside the central window. For
        /// example, with windowLength 20 the buffer has 24 slots and peaks at indices 2 to 21
        /// qualify.
        /// </summary>
        internal void AccumulateInputBuffer(int channel, float referenceLevel, bool isOnset, float activity)
        {
            float maxValue = 0f;


            int maxIndex = 0;
            
            for (int i = 0; i < fineTuningInputBuffer.Length; i++)
            {
                if (maxValue < fineTuningInputBuffer[i])
                {
                    maxValue = fineTuningInputBuffer[i];
                    maxIndex = i;
                }
            }
			float threshold = (isOnset ? 0.9f : 0.33f);
			float zigActivityLimit = 0.5f;
			int margin = (fineTuningInputBuffer.Length - windowLength) / 2;
			
            if ((maxValue > 0f) && (maxValue > (threshold * referenceLevel)) && (activity > zigActivityLimit) && (maxIndex >= margin) && (maxIndex < (margin + windowLength)))
            {
                float weight = 0f;
                if (isOnset)
                {
                    onsetCounts[channel]++;
                    // Dividing by the peak scales an onset profile so its peak adds exactly 1, and
                    // an offset profile so its peak adds 0.33.
                    weight = 1f / maxValue;
                }
                else
                {
                    offsetCounts[channel]++;
                    weight = sequenceTolerance / maxValue;
                }
                for (int position = 0; position < windowLength; position++)
                {
                    // Skips the two margin slots at each end, so histogram position 0 reads buffer
                    // index 2.
                    histogram[position, channel] += weight * fineTuningInputBuffer[position + margin];
                }
            }
        }

        /// <summary>
        /// Returns 0 until a channel has at least 3 accepted onsets or 3 accepted offsets, or while
        /// the peak is near the centre. The result is a fraction of windowLength. For example, with
        /// windowLength 20, center is 9 and a peak at 15 gives 6/20 = 0.3.
        /// </summary>
        internal float GetHistogramOffset(int channel, bool interpolate)
        {
            if ((onsetCounts[channel] < 3) && (offsetCounts[channel] < 3))
            {
                return 0f;
            }
            float maxValue = 0f;
            int maxIndex = 0;
            for (int position = 0; position < windowLength; position++)
            {
                if (maxValue < histogram[position, channel])
                {
                    maxValue = histogram[position, channel];
                    maxIndex = position;
                }
            }

            // Integer division, so an even windowLength puts the centre on the lower of the two
            // middle positions.
            int center = (windowLength - 1) / 2;
            
            // relative distance from expected center.
            float relativeOffset = (float)(maxIndex - center) / windowLength;

            if ((relativeOffset > -0.25f) && (relativeOffset < 0.25f))
            {
                return 0f;
            }
            if (!interpolate)
            {
                return relativeOffset;
            }

            // NON-INTEGER POSITION OF THE LOCAL MAXIMUM VIA INVERSE PARABOLIC INTERPOLATION
            float peakPosition = maxIndex;
            // Needs both neighbours, so a peak at either edge keeps its integer position.
            if ((maxIndex > 0) && (maxIndex < (windowLength - 1)))
            {
                float slope = (histogram[maxIndex + 1, channel] - histogram[maxIndex - 1, channel]) / 2f;
                float curvature = (histogram[maxIndex + 1, channel] + histogram[maxIndex - 1, channel]) / 2f - histogram[maxIndex, channel];
                // Example: neighbours 2 and 3 around a peak of 4 give slope 0.5, curvature -1.5
                // and shift 0.167. If all three values are equal, the shift is infinite or NaN and
                // fails the 0.9 test below.
                float shift = -slope / (2f * curvature);
                if (Mathf.Abs(shift) < 0.9f)
                {
                    peakPosition += shift;
                }
            }

            relativeOffset = (peakPosition - center) / windowLength;
            // Uses a wider dead zone than the integer check, so an interpolated peak near ±0.25
            // can still return 0.
            if ((relativeOffset > -0.3f) && (relativeOffset < 0.3f))
            {
                return 0f;
            }
            return relativeOffset;
        }

        /// <summary>
        /// Extends a channel's sequence when it is empty or the offset is within 0.33 of its mean.
        /// Otherwise it counts a miss.
        /// </summary>
        internal void UpdateSequence(int channel, bool reset, float offset, bool isRepeated)
        {
            if (reset)
            {
                ResetSequence(channel);
            }
            else if ((sequenceLengths[channel] == 0) || (Mathf.Abs(offset - sequenceMeans[channel]) <= sequenceTolerance))
            {
                if ((sequenceLengths[channel] > 0) && (channel != previousChannel) && (Mathf.Abs(offset - previousOffset) > 0.5f))
                {
                    sequenceSwitchedChannel[channel] = true;
                }
                sequenceLengths[channel]++;
                // Incremental mean: offsets 2 then 2.3 give means 2 and then 2.15.
                sequenceMeans[channel] += (offset - sequenceMeans[channel]) / sequenceLengths[channel];
                if ((sequenceLengths[channel] == 1) || !isRepeated)						// always accept the first item in the interval sequence; a repeated item is not counted again.
                {
                    sequenceAcceptedCounts[channel]++;
                }
                // Three accepted items confirm the sequence, and the flag stays set until
                // ResetSequence.
                if (sequenceAcceptedCounts[channel] >= 3)
                {
                    sequenceConfirmed[channel] = true;
                }
            }
            else
            {
                sequenceMisses[channel]++;
                // Misses are never cleared by a later hit. A one-item sequence resets on its first
                // miss, and any longer sequence resets on its second miss.
                if ((sequenceMisses[channel] >= sequenceLengths[channel]) || (sequenceMisses[channel] > 1))			// the last condition: even if it is a small inconsistency, we do not want to read two individual events far from eachother as an interval sequence
                {
                    ResetSequence(channel);
                }
            }
            // Recorded for every call, including resets and misses, so the switched-channel test
            // in later calls compares against the most recent call on any channel.
            previousChannel = channel;
            previousOffset = offset;
        }


        private void ResetSequence(int channel)
        {
            sequenceMeans[channel] = 0f;
            sequenceConfirmed[channel] = false;
            sequenceSwitchedChannel[channel] = false;
            sequenceLengths[channel] = 0;
            sequenceAcceptedCounts[channel] = 0;
            sequenceMisses[channel] = 0;
        }


        /// <summary>
        /// channelPitchOffsets must cover every channel index used. The sequence mean is rejected
        /// when it lies within 0.33 of a neighbour's pitch offset minus this channel's. For
        /// example, pitch offsets [0, 5] with a mean of 4.8 on channel 0 match the neighbour, so
        /// the histogram result is returned.
        /// </summary>
        public float GetOffset(int channel, bool interpolate, sbyte[] channelPitchOffsets)
        {
            bool matchesNeighbour = false;
            if ((channel > 0) && (Mathf.Abs(sequenceMeans[channel] - (channelPitchOffsets[channel - 1] - channelPitchOffsets[channel])) < neighbourTolerance)
                || (channel < (channelPitchOffsets.Length - 1)) && (Mathf.Abs(sequenceMeans[channel] - (channelPitchOffsets[channel + 1] - channelPitchOffsets[channel])) < neighbourTolerance))
            {
                matchesNeighbour = true;
            }
            // A mean whose magnitude exceeds 8.5 also falls back to the histogram.
            bool tooLarge = Mathf.Abs(sequenceMeans[channel]) > 8.5f;
            if ((sequenceConfirmed[channel] && sequenceSwitchedChannel[channel]) && !matchesNeighbour && !tooLarge)
            {
                return sequenceMeans[channel];
            }
            return GetHistogramOffset(channel, interpolate);
        }


        public void Reset()
        {
            ClearHistogram();
            for (int channel = 0; channel < channelCount; channel++)
            {
                ResetSequence(channel);
            }
        }
    }
}
