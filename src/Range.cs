/*
 * Generic interval whose bounds only widen as values are added.
 */
using System;
public class Range<T> where T : IComparable
{
	public T LowerBound { get; private set; }

	public T UpperBound { get; private set; }

	public Range(T lowerBound, T upperBound)
	{
		LowerBound = lowerBound;
		UpperBound = upperBound;
	}

	public void AddToRange(T value)
	{
		// For example, Range(3, 7) with AddToRange(1) becomes 1..7, while adding 5 changes
		// nothing. The constructor does not check lower ≤ upper.
		if (value.CompareTo(LowerBound) < 0)
		{
			LowerBound = value;
		}
		if (value.CompareTo(UpperBound) > 0)
		{
			UpperBound = value;
		}
	}
}
