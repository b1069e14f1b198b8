/*
 * Keeps a left and a right channel buffer in step and reports the smaller of their capacities.
 * Data goes in as stereo pairs, as one mono source copied to both channels, or as zeros. It comes
 * out through a mono reader that averages the channels into a scratch array, or through two
 * single-channel readers. Those readers' counts are fixed per read cycle, so both channels advance
 * by the same amount.
 */
using System;
using Drasaren.VectorToolsAPI;

public class StereoBuffer
{
    private readonly IRWBuffer leftBuffer;
    private readonly IRWBuffer rightBuffer;
    private readonly float[] tempMonoBuffer;
    private readonly IReadableBuffer monoReader;

    public StereoBuffer(int capacity)
    {
        leftBuffer = new RingBuffer(capacity);
        rightBuffer = new RingBuffer(capacity);
        tempMonoBuffer = new float[capacity];
        monoReader = GetMonoReader();
    }

    public StereoBuffer(IRWBuffer leftBuffer, IRWBuffer rightBuffer, int capacity)
    {
        this.leftBuffer = leftBuffer;
        this.rightBuffer = rightBuffer;
        // Here capacity sizes the scratch array, which must hold the largest read region the given
        // buffers can return.
        tempMonoBuffer = new float[capacity];
        monoReader = GetMonoReader();
    }

    public int WriteZeros(int count)
    {
        int processed = Math.Min(count, WriteCapacity);

        leftBuffer.WriteZeros(processed);
        rightBuffer.WriteZeros(processed);

        return processed;
    }

    public void Clear()
    {
        leftBuffer.Clear();
        rightBuffer.Clear();
    }

    public int ReadCapacity
    {
        get { return Math.Min(leftBuffer.ReadCapacity, rightBuffer.ReadCapacity); }
    }

    public int WriteCapacity
    {
        get { return Math.Min(leftBuffer.WriteCapacity, rightBuffer.WriteCapacity); }
    }

    public int WriteStereo(IReadableBuffer left, IReadableBuffer right)
    {
        // Both inputs are read by the same count, so the channels stay aligned.
        int processed = Math.Min(WriteCapacity, Math.Min(left.ReadCapacity, right.ReadCapacity));

        left.Read(leftBuffer, processed);
        right.Read(rightBuffer, processed);

        return processed;
    }

    public int WriteMono(IReadableBuffer mono)
    {
        int processed = Math.Min(WriteCapacity, mono.ReadCapacity);

        int remaining = processed;
        while (remaining > 0)
        {
            ArraySlice left = leftBuffer.GetWriteRegion(remaining);
            ArraySlice right = rightBuffer.GetWriteRegion(remaining);
            ArraySlice area = mono.GetReadRegion(remaining);

            // Each pass takes the shortest of the three contiguous regions, so a wrap in any
            // buffer just splits the copy. If left wraps after 3 and 5 mono samples are ready, 3
            // are copied and then the other 2.
            int inc = Math.Min(Math.Min(area.Count, left.Count), right.Count);

            Array.Copy(area.Data, area.Offset, left.Data, left.Offset, inc);
            Array.Copy(area.Data, area.Offset, right.Data, right.Offset, inc);
            mono.CommitRead(inc);

            leftBuffer.CommitWrite(inc);
            rightBuffer.CommitWrite(inc);

            remaining -= inc;
        }

        return processed;
    }

    public IReadableBuffer GetMonoReader()
    {
        return new MonoReader(this);
    }

    public SyncedSingleChannelReaders GetChannelReaders()
    {
        return new SyncedSingleChannelReaders(this);
    }

    public int ReadTo(StereoBuffer other)
    {
        int processed = Math.Min(ReadCapacity, other.WriteCapacity);
        leftBuffer.Read(other.leftBuffer, int.MaxValue);
        rightBuffer.Read(other.rightBuffer, int.MaxValue);

        return processed;
    }

    private class LeftReadableBufferSlice : IReadableBuffer
    {
        private readonly IReadableBuffer buffer;
        /// <summary>
        /// Null passes the wrapped buffer's capacity through; during a read cycle it holds the
        /// snapshot and counts down with each commit.
        /// </summary>
        internal int? remaining;

        internal LeftReadableBufferSlice(IReadableBuffer buffer)
        {
            this.buffer = buffer;
        }

        public ArraySlice GetReadRegion(int maxCount)
        {
            return buffer.GetReadRegion(maxCount);
        }

        public void CommitRead(int count)
        {
            buffer.CommitRead(count);
            // Uses .Value, so commits belong between StartNewReadCycle and AssertReadsAreInSync;
            // while remaining is null, this throws InvalidOperationException.
            remaining = remaining.Value - count;
        }

        public int ReadCapacity
        {
            get { return remaining ?? buffer.ReadCapacity; }
        }
    }

    /// <summary>
    /// Both fields are class references, so copies of this struct share the same readers and
    /// counts.
    /// </summary>
    public struct SyncedSingleChannelReaders
    {
        private readonly LeftReadableBufferSlice left;
        private readonly LeftReadableBufferSlice right;

        internal SyncedSingleChannelReaders(StereoBuffer buffer)
        {
            left = new LeftReadableBufferSlice(buffer.leftBuffer);
            right = new LeftReadableBufferSlice(buffer.rightBuffer);
        }

        public IReadableBuffer Left
        {
            get { return left; }
        }

        public IReadableBuffer Right
        {
            get { return right; }
        }

        public void StartNewReadCycle()
        {
            int min = Math.Min(left.ReadCapacity, right.ReadCapacity);
            // Both readers get the smaller capacity, so neither channel can be read further than
            // the other.
            left.remaining = right.remaining = min;
        }

        public void AssertReadsAreInSync()
        {
            if (left.remaining != right.remaining)
            {
                throw new InvalidOperationException(
                    string.Format(
                        "Single channel reads are out of sync! left capacity: {0}, right capacity: {1}",
                        left.remaining,
                        right.remaining));
            }
            // Clearing ends the cycle and returns both readers to pass-through capacity.
            left.remaining = right.remaining = null;
        }
    }

    private struct MonoReader : IReadableBuffer
    {
        private readonly StereoBuffer source;

        internal MonoReader(StereoBuffer source)
        {
            this.source = source;
        }

        public ArraySlice GetReadRegion(int maxCount)
        {
            return source.ReadAndAverageCaptureChannels(maxCount);
        }

        /// <summary>
        /// Commits the same count on both channels, matching the averaged samples the caller
        /// consumed.
        /// </summary>
        public void CommitRead(int count)
        {
            source.leftBuffer.CommitRead(count);
            source.rightBuffer.CommitRead(count);
        }

        public int ReadCapacity
        {
            get { return  source.ReadCapacity; }
        }
    }

    /// <summary>
    /// Averages the two channels: left 0.4 and right 0.2 give 0.3. The returned slice points into
    /// tempMonoBuffer, so the next call overwrites it; use it before reading again.
    /// </summary>
    private ArraySlice ReadAndAverageCaptureChannels(int maxCount)
    {
        // Merge channels
        ArraySlice left = leftBuffer.GetReadRegion(maxCount);
        ArraySlice right = rightBuffer.GetReadRegion(maxCount);

        // Only as many samples as both channels offer contiguously are averaged.
        int min = Math.Min(left.Count, right.Count);

        left.CopyTo(tempMonoBuffer);
        ArraySlice averageMono = tempMonoBuffer.Slice(0, min);
        VectorAPI.ElementWiseAdd(right, averageMono);
        VectorAPI.MultiplyVectorByScalar(averageMono, 0.5f);

        return averageMono;
    }
}
