/*
 * Extension methods that feed an IReadableBuffer or an array into an IProcessor, committing on the
 * buffer whatever the processor reports as consumed.
 */
using System;
using Drasaren.DSPUtilities;

public static class ProcessorExtensions
{
    /// <summary>
    /// Works in pieces because a read region can stop short at a wrap. The loop runs at least once
    /// and ends when a pass consumes nothing, for example once readCount reaches 0.
    /// </summary>
    public static int Process<TParameters>(this IProcessor<TParameters> self, TParameters parameters, IReadableBuffer buffer, int maxCount = int.MaxValue)
    {
        int readCount = Math.Min(maxCount, buffer.ReadCapacity);
        int processedCount = 0;
        int processed;
        do
        {
            ArraySlice readRegion = buffer.GetReadRegion(readCount);
            processed = self.Process(readRegion, parameters);
            buffer.CommitRead(processed);
            readCount -= processed;
            processedCount += processed;
        } while (processed > 0);
        return processedCount;
    }

    public static int Process(this IProcessor self, IReadableBuffer buffer, int maxCount = int.MaxValue)
    {
        return self.Process<NoParameters>(null, buffer, maxCount);
    }

    /// <summary>
    /// maxCount limits the array wrapper, not the drain.
    /// </summary>
    public static int Process(this IProcessor self, float[] data, int offset = 0, int maxCount = int.MaxValue)
    {
        return self.Process<NoParameters>(null, new ReadableArrayWrapper(data, offset, maxCount), int.MaxValue);
    }
}
