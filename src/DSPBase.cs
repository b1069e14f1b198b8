/*
 * Two resamplers. ContinuousResampler does overlap-add: each frame is windowed by the kernel and
 * added onto a ring buffer at its write position. The write pointer is then pulled back so only
 * processingFrameStride samples become readable, while the tail waits for the next frame.
 * OfflineResampler interpolates linearly and carries its fractional position and last sample
 * across Process calls.
 */
using System;
using System.Diagnostics;
using Drasaren.VectorToolsAPI;


internal class ContinuousResampler : IReadableBuffer
{
    private readonly RingBuffer outputBuffer;
    private readonly float[] filterKernel;
    private readonly int filterLength;
    private readonly int processingFrameStride;

    private readonly ReadableArrayWrapper fadeOutBuffer = new ReadableArrayWrapper(null);

    public ContinuousResampler(int outputCapacity, float[] filterKernel, int? processingFrameStride = null)
    {
        outputBuffer = new RingBuffer(outputCapacity);
        this.filterKernel = filterKernel;
        filterLength = filterKernel.Length;
        // Defaults to half the kernel, so 1024 taps give a stride of 512.
        this.processingFrameStride = processingFrameStride ?? filterKernel.Length/2;
    }

    public void Reset()
    {
        // Frames are added onto the buffer, so samples left from before the reset are zeroed too.
        outputBuffer.Clear();
        outputBuffer.WriteZeros(outputBuffer.Capacity);
        outputBuffer.Clear();
    }

    /// <summary>
    /// Reads filterLength samples from input, which leaves the write pointer filterLength ahead;
    /// rewinding by filterLength - stride leaves a net gain of stride. With length 8 and stride 4:
    /// 8 are added, 4 are rewound, 4 become readable, and the last 4 stay in place for the next
    /// frame to add onto.
    /// </summary>
    public int ProcessFrame(float[] input)
    {
        // Apply time domain resampling filter
        VectorAPI.ElementWiseMultiply((ArraySlice) filterKernel, (ArraySlice) input);
        // Copy input to output by adding onto previous data
        int read = fadeOutBuffer.SetData(input).PerformReadingArrayOperation(outputBuffer, PerformArrayAdd, filterLength);
        // Move write pointer back to correct location
        outputBuffer.RewindWrite(filterLength - processingFrameStride);
        // Return number of new frames available
        return processingFrameStride;
    }

    public ArraySlice GetReadRegion(int maxCount)
    {
        return outputBuffer.GetReadRegion(maxCount);
    }

    public void CommitRead(int count)
    {
        // Consumed samples are zeroed because later frames add onto these positions once the ring
        // wraps.
        outputBuffer.CommitReadWithExtraOperation(PerformArrayClear, count);
    }

    public int ReadCapacity
    {
        get { return outputBuffer.ReadCapacity; }
    }

    static readonly BufferExtensions.ArrayOperation PerformArrayClear = (data, offset, count) =>
    {
        Array.Clear(data, offset, count);
    };

    static readonly BufferExtensions.ArrayToArrayOperation PerformArrayAdd = (fromArray, fromOffset, toArray, toOffset, count) =>
    {
        VectorAPI.ElementWiseAdd(fromArray.Slice(fromOffset, count), toArray.Slice(toOffset, count));
    };
}

internal class OfflineResampler : IProcessor<float>
{
    private readonly IWritableBuffer outputBuffer;

    private float acum;
    private float previous;

    public OfflineResampler(IWritableBuffer outputBuffer)
    {
        this.outputBuffer = outputBuffer;
    }

    public void Reset()
    {
        acum = 0;
        previous = 0;
    }

    public int Process(ArraySlice input, float ratio)
    {
        if (input.Count == 0)
        {
            return 0;
        }

        // The region can be smaller than WriteCapacity; RingBuffer, for one, stops it at the end
        // of its array.
        ArraySlice output = outputBuffer.GetWriteRegion(outputBuffer.WriteCapacity);

        int outputWritten = output.Offset;
        int outputMax = output.Offset + output.Count;

        int inputRead = input.Offset;
        int inputMax = input.Offset + input.Count;

        while (inputRead < inputMax && outputWritten < outputMax)
        {
            // Use last item from previous call
            if (inputRead - 1 >= input.Offset)
            {
                previous = input.Data[inputRead - 1];
            }

            while (acum <= 0 && outputWritten < outputMax)
            {
                float refVal = input.Data[inputRead];
                float alpha = -acum;
                // acum is the output position relative to refVal in input samples, within (-1, 0];
                // at -0.25 the result is 0.25*previous + 0.75*refVal.
                output.Data[outputWritten] = alpha*previous + (1 - alpha)*refVal;
                acum += ratio;
                ++outputWritten;
            }

            // ratio is input samples per output sample. With 0.5, two outputs fall on each input
            // (acum 0, then -0.5 after the step); with 2, every other input is skipped. If output
            // fills while acum <= 0, the step is 0 and the current sample is not consumed.
            int increment = (int) Math.Ceiling(acum);
            acum -= increment;
            inputRead += increment;
        }

        // Adjust time properly for last frame
        int remaining = inputRead - input.Offset - input.Count;
        // A step past the end is carried into acum, so the next call skips the same number of its
        // first samples.
        if (remaining > 0)
        {
            acum += remaining;
        }

        // Update previous item with last consumed item
        int lastConsumed = Math.Min(inputRead, inputMax) - 1;
        if (lastConsumed >= input.Offset)
        {
            previous = input.Data[lastConsumed];
        }

        outputBuffer.CommitWrite(outputWritten - output.Offset);

        return Math.Min(inputRead - input.Offset, input.Count);
    }
}
