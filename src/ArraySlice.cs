/*
 * Describes a window of Count floats starting at Offset in a shared array, so code can pass
 * sub-ranges without copying elements; Take, Drop and CopyTo derive new windows or copy between
 * them.
 */
using System;

public struct ArraySlice
{
	public readonly float[] Data;
	public readonly int Offset;
	public readonly int Count;

	public ArraySlice(float[] data, int offset = 0, int count = Int32.MaxValue)
	{
		Data = data;
		Offset = offset;
		// Clamped so the window never runs past the end of the array, which is why the default
		// Int32.MaxValue means "to the end"; data must be non-null because its Length is read.
		Count = Math.Min(count, data.Length - offset);
	}

	public int EndIndex { get { return Offset + Count; } }

	public static implicit operator ArraySlice(float[] data)
	{
		return new ArraySlice(data);
	}

	public ArraySlice Take(int count)
	{
		return new ArraySlice(Data, Offset, count);
	}

	public ArraySlice Drop(int count)
	{
		// E.g. offset 2 and count 5 with Drop(3) give offset 5 and count 2.
		return new ArraySlice(Data, Offset + count, Count - count);
	}

	public int CopyTo(ArraySlice destinationSlice)
	{
		int count = Math.Min(Count, destinationSlice.Count);
		Array.Copy(Data, Offset, destinationSlice.Data, destinationSlice.Offset, count);
		return count;
	}

	// For comparisons, assignments here, etc.
	public static ArraySlice Empty = new float[] { };
}
