/*
 * Reads from a float array through a cursor that can be rewound; SetData points the same instance
 * at new data and returns it for chaining, and a null array gives zero capacity. GetReadRegion
 * does not clamp count to the remaining samples.
 */
using System;

public class ReadableArrayWrapper : IReReadableBuffer, IReadableBuffer
{
	float[] buffer;
	int position;
	int remaining;

	public ReadableArrayWrapper(float[] data = null, int offset = 0, int count = Int32.MaxValue)
	{
		SetData(data, offset, count);
	}

	public ReadableArrayWrapper SetData(float[] data, int offset = 0, int count = Int32.MaxValue)
	{
		buffer = data;
		position = offset;
		remaining = data != null ? Math.Min(count, data.Length - offset) : 0;
		return this;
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
