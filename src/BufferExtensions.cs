/*
 * Adds array-based reading, writing, zero-filling and discarding to the buffer interfaces. Plain
 * arrays are wrapped in the private ArrayBuffer cursor so every transfer goes through
 * PerformReadingArrayOperation, which copies in a loop because either side may hand out only part
 * of a request as one contiguous region, as a ring buffer does at its wrap point.
 */
using System;

public static class BufferExtensions
{
	public delegate void ArrayOperation(float[] source, int sourceIndex, int count);
	public delegate void ArrayToArrayOperation(float[] source, int sourceIndex, float[] destination, int destinationIndex, int count);
	/// <summary>
	/// Array.Copy held as a delegate so that copies can be passed to PerformReadingArrayOperation.
	/// </summary>
	static ArrayToArrayOperation CopyOperation = Array.Copy;

	/// <summary>
	/// Position and remaining count over an array, usable as either end of a transfer; region
	/// requests are not clamped, since callers pass counts already bounded by the capacities.
	/// </summary>
	private struct ArrayBuffer : IReWritableBuffer, IReReadableBuffer, IWritableBuffer, IReadableBuffer
	{
		float[] buffer;
		int position;
		int remaining;

		public ArrayBuffer(float[] data = null, int offset = 0, int count = Int32.MaxValue)
		{
			buffer = data;
			position = offset;
			remaining = data != null ? Math.Min(count, data.Length - offset) : 0;
		}

		public int WriteCapacity { get { return remaining; } }

		public ArraySlice GetWriteRegion(int count)
		{
			return new ArraySlice(buffer, position, count);
		}

		public void CommitWrite(int count)
		{
			position += count;
			remaining -= count;
		}

		public int ReadCapacity { get { return remaining; } }

		public ArraySlice GetReadRegion(int count)
		{
			return new ArraySlice(buffer, position, count);
		}

		public void CommitRead(int count)
		{
			position += count;
			remaining -= count;
		}

		public void RewindRead(int count)
		{
			position -= count;
			remaining += count;
		}
	}

	public static int Read(this IReadableBuffer source, IWritableBuffer destination, int count = Int32.MaxValue)
	{
		return source.PerformReadingArrayOperation(destination, CopyOperation, count);
	}

	public static int Read(this IReadableBuffer source, ArraySlice destination)
	{
		return source.Read(destination.Data, destination.Offset, destination.Count);
	}

	public static int Read(this IReadableBuffer source, float[] destination, int offset = 0, int count = Int32.MaxValue)
	{
		// ArrayBuffer is a struct; passed as a generic argument it is not boxed, and its cursor
		// moves only on the method's own copy.
		return source.PerformReadingArrayOperation(new ArrayBuffer(destination, offset, count), CopyOperation, count);
	}

	public static int Write(this IWritableBuffer destination, float[] source, int offset = 0, int count = Int32.MaxValue)
	{
		return PerformReadingArrayOperation(new ArrayBuffer(source, offset, count), destination, CopyOperation, count);
	}

	public static int Write(this IWritableBuffer destination, ArraySlice source)
	{
		return destination.Write(source.Data, source.Offset, source.Count);
	}

	public static int WriteZeros(this IWritableBuffer destination, int count)
	{
		// Loops because a write region may be shorter than requested, e.g. at a ring buffer's wrap
		// point.
		int retValue = Math.Min(destination.WriteCapacity, count);

		int written = 0;
		while (written < retValue)
		{
			int numToCopy = retValue - written;
			var writeRegion = destination.GetWriteRegion(numToCopy);
			Array.Clear(writeRegion.Data, writeRegion.Offset, writeRegion.Count);
			written += writeRegion.Count;
			destination.CommitWrite(writeRegion.Count);
		}
		return retValue;
	}

	public static int Discard(this IReadableBuffer source, int count)
	{
		int discarded = Math.Min(count, source.ReadCapacity);
		source.CommitRead(discarded);
		return discarded;
	}

	public static void Clear(this IReadableBuffer source)
	{
		source.Discard(Int32.MaxValue);
	}

	public static int PerformReadingArrayOperation<TReadBuffer, TWriteBuffer>(this TReadBuffer source, TWriteBuffer destination, ArrayToArrayOperation operation, int count)
		where TReadBuffer : IReadableBuffer
		where TWriteBuffer : IWritableBuffer
	{
		// Example: count 8, read capacity 10, write capacity 20 and a read region of 3 before a
		// wrap; the loop copies 3, then 5, and returns 8.
		var retValue = Math.Min(count, Math.Min(source.ReadCapacity, destination.WriteCapacity));
		int remaining = retValue;
		while (remaining > 0)
		{
			var readRegion = source.GetReadRegion(remaining);
			var writeRegion = destination.GetWriteRegion(remaining);

			// Both commits use the same number, so source and destination advance in step.
			var numToCopy = Math.Min(readRegion.Count, writeRegion.Count);
			operation(readRegion.Data, readRegion.Offset, writeRegion.Data, writeRegion.Offset, numToCopy);
			source.CommitRead(numToCopy);
			destination.CommitWrite(numToCopy);

			remaining -= numToCopy;
		}
		return retValue;
	}

	public static void CommitReadWithExtraOperation(this IReadableBuffer buffer, ArrayOperation operation, int count)
	{
		// Runs operation over each readable region before committing it, so count samples are
		// consumed in one or more contiguous pieces.
		int remaining = count;
		while (remaining > 0)
		{
			var region = buffer.GetReadRegion(remaining); // This should always be bigger than 0 if count is > 0.
			operation(region.Data, region.Offset, region.Count);
			buffer.CommitRead(region.Count);
			remaining -= region.Count;
		}
	}
}
