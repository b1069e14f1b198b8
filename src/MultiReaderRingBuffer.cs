/*
 * Ring buffer with one writer and any number of readers, each keeping its own read position and
 * unread count. CommitWrite adds the written count to every reader. WriteCapacity is capacity
 * minus the largest unread count, so the slowest reader limits writing. That maximum is cached,
 * and the cache is cleared whenever a read, rewind, write or Clear changes a count.
 */
using System.Collections.Generic;
using System.Diagnostics;

internal class MultiReaderRingBuffer : RingBufferBase, IWritableBuffer
{
	private class Reader : IReReadableBuffer, IReadableBuffer
	{
		private readonly MultiReaderRingBuffer owner;

		private int readPosition;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int available;

		public Reader(MultiReaderRingBuffer owner)
		{
			this.owner = owner;
			// A new reader starts at the current write position, so it sees only data committed
			// after it was created.
			readPosition = owner.writePosition;
		}

		public void Reset()
		{
			readPosition = owner.writePosition;
			Available = 0;
		}

		public ArraySlice GetReadRegion(int count)
		{
			// The region stops at the end of the array. With capacity 8, position 6 and count 5,
			// it returns 2 items, and the rest needs a second call after committing.
			int length = ((count < owner.capacity - readPosition) ? count : (owner.capacity - readPosition));
			return new ArraySlice(owner.data, readPosition, length);
		}

		public void CommitRead(int count)
		{
			owner.Advance(ref readPosition, count);
			Available -= count;
			owner.cachedMaxAvailable = null;
		}

		public int ReadCapacity => Available;

		public int Available
		{
			get
			{
				return available;
			}
			set
			{
				available = value;
			}
		}

		public void RewindRead(int count)
		{
			Available += count;
			// Moves the position backward by count and restores the same amount to Available,
			// undoing an earlier CommitRead.
			owner.Advance(ref readPosition, -count);
			owner.cachedMaxAvailable = null;
		}
	}

	private readonly List<Reader> readers = new List<Reader>();

	private int writePosition;

	private int? cachedMaxAvailable;

	private int MaxAvailable
	{
		get
		{
			int? cached = cachedMaxAvailable;
			if (!cached.HasValue)
			{
				int max = 0;
				for (int i = 0; i < readers.Count; i++)
				{
					if (readers[i].Available > max)
					{
						max = readers[i].Available;
					}
				}
				cachedMaxAvailable = max;
			}
			return cachedMaxAvailable.Value;
		}
	}

	public int WriteCapacity => capacity - MaxAvailable;

	public MultiReaderRingBuffer(int capacity)
		: base(capacity)
	{
	}

	public IReReadableBuffer CreateReader()
	{
		Reader reader = new Reader(this);
		readers.Add(reader);
		return reader;
	}

	public void Clear()
	{
		cachedMaxAvailable = null;
		writePosition = 0;
		foreach (Reader item in readers)
		{
			item.Reset();
		}
	}

	public ArraySlice GetWriteRegion(int count)
	{
		// Clamped at the array's end in the same way as reads, so a write that wraps needs two
		// regions.
		int length = ((count < capacity - writePosition) ? count : (capacity - writePosition));
		return new ArraySlice(data, writePosition, length);
	}

	public void CommitWrite(int count)
	{
		Advance(ref writePosition, count);
		for (int i = 0; i < readers.Count; i++)
		{
			readers[i].Available += count;
		}
		cachedMaxAvailable = null;
	}
}
