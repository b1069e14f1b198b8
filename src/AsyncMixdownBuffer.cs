/*
 * Mixes several independent writers into one ring buffer. Each writer adds its samples into the
 * shared data at its own position, and reads are limited to the samples that every writer has
 * already supplied. Slots are zeroed once read, so the next round of additions starts from
 * silence. The minimum fill across writers is cached and the cache is dropped on every write, read
 * or clear.
 */
using System;
using System.Collections.Generic;
using Drasaren.VectorToolsAPI;

public class AsyncMixdownBuffer : RingBufferBase, IReadableBuffer
{
	private class Writer : IProcessor, IProcessor<NoParameters>
	{
		AsyncMixdownBuffer owner;
		int writePosition;

		public int AvailableSamples;

		public Writer(AsyncMixdownBuffer owner)
		{
			this.owner = owner;
			// A new writer starts at the current read point with nothing available.
			writePosition = owner.readPosition;
		}

		public void Reset()
		{
			writePosition = owner.readPosition;
			AvailableSamples = 0;
		}

		public int Process(ArraySlice input, NoParameters parameters)
		{
			int dozSpace = owner.capacity - AvailableSamples;
			int removeSpace = owner.capacity - writePosition;
			// Limited by the writer's free space and by the distance to the array end, so the add
			// touches a single contiguous region.
			int count = Math.Min(input.Count, Math.Min(dozSpace, removeSpace));

			// This will also just fail if something weird has happened
			VectorAPI.ElementWiseAdd(input.Take(count), owner.data.Slice(writePosition, count));
			// A write can change the minimum fill, so the cached read capacity must be recomputed.
			owner.cachedReadCapacity = null;
			AvailableSamples += count;
			owner.Advance(ref writePosition, count);

			return count;
		}
	}

	readonly List<Writer> writers = new List<Writer>();

	int readPosition;
	int? cachedReadCapacity;

	public AsyncMixdownBuffer(int size) : base(size)
	{
	}

	int MinAvailableSamples
	{
		get
		{
			if (cachedReadCapacity == null)
			{
				int min = int.MaxValue;
				for (int i = 0; i < writers.Count; i++)
				{
					if (writers[i].AvailableSamples < min)
						min = writers[i].AvailableSamples;
				}
				cachedReadCapacity = min;
			}
			return cachedReadCapacity.Value;
		}
	}

	public IProcessor GetWriter()
	{
		var retValue = new Writer(this);
		writers.Add(retValue);
		return retValue;
	}

	public void Clear()
	{
		readPosition = 0;
		cachedReadCapacity = null;
		Array.Clear(data, 0, data.Length);

		foreach (var writer in writers)
		{
			writer.Reset();
		}
	}

	public ArraySlice GetReadRegion(int count)
	{
		// Stops at the array end; reading across the wrap point takes a second call.
		var readCount = Math.Min(count, capacity - readPosition);
		return new ArraySlice(data, readPosition, readCount);
	}

	public void CommitRead(int count)
	{
		// Zeroing before advancing keeps mixing by addition correct when writers wrap around onto
		// these slots.
		Array.Clear(data, readPosition, count);
		Advance(ref readPosition, count);
		for (int i = 0; i < writers.Count; i++)
		{
			writers[i].AvailableSamples -= count;
		}
		cachedReadCapacity = null;
	}

	public int ReadCapacity { get { return MinAvailableSamples; } }
}
