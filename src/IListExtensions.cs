/*
 * In-place operations and searches over IList<T>: swapping, filling, counting, finding the
 * maximum, shuffling and binary search. Swap returns the list for chaining, and Shuffle is built
 * on Swap.
 */
using System;
using System.Collections.Generic;

public static class IListExtensions
{
	public static IList<T> Swap<T>(this IList<T> list, int i, int j)
	{
		if (i != j)
		{
			T element = list[i];
			list[i] = list[j];
			list[j] = element;
		}

		return list;
	}

	public static int CountEntriesGreaterThan<T>(this IList<T> list, T threshold)
		where T : IComparable<T>
	{
		int count = 0;
		// length is read once, when the loop starts.
		for (int index = 0, length = list.Count; index != length; index++)
			if (list[index].CompareTo(threshold) > 0)
				count++;
		return count;
	}

	public static void Fill<T>(this IList<T> list, T value)
	{
		for (int index = 0; index < list.Count; index++)
			list[index] = value;
	}

	public static int MaxElementIndex<T>(this IList<T> list)
		where T : IComparable<T>
	{
		if (list.Count == 0)
			throw new ArgumentException("Can't search for max element index in an empty list");

		var maxElement = list[0];
		int maxElementIndex = 0;
		for (int index = 1; index < list.Count; index++)
		{
			var element = list[index];
			// The strict comparison keeps the first of equal maxima, so [3, 7, 7] gives index 1.
			if (element.CompareTo(maxElement) > 0)
			{
				maxElement = element;
				maxElementIndex = index;
			}
		}
		return maxElementIndex;
	}

	public static void Shuffle<T>(this IList<T> list)
	{
		int count = list.Count;
		var rng = new Random();
		while (count > 1)
		{
			// Picks k from the unshuffled prefix [0, count) and swaps it into the last prefix
			// slot. With count 4, k is 0 to 3 and is swapped with index 3.
			int k = rng.Next(count--);
			list.Swap(k, count);
		}
	}

	///<summary>
	///  Generalised version of binary search algorithm, that works on an IList
	///  of items of type T that are known to implement the interface I,
	///  using a comparer of I.
	///</summary>
	public static int BinarySearchOnInterface<T, I>(this IList<T> list, I value, IComparer<I> comparer)
		where T : I
	{
		int minIndex = 0;
		// The list must be sorted ascending by comparer. An empty list skips the loop and returns
		// ~0, which is -1.
		int maxIndex = list.Count - 1;
		while (minIndex <= maxIndex)
		{
			// This avoids the overflow that minIndex + maxIndex could cause.
			int midIndex = minIndex + (maxIndex - minIndex) / 2;
			int comparison = comparer.Compare(value, (I)list[midIndex]);
			if (comparison == 0)
				return midIndex;
			else if (comparison < 0)
				maxIndex = midIndex - 1;
			else
				minIndex = midIndex + 1;
		}
		// A miss returns the complement of the insertion point, which is always negative.
		// Insertion point 2 gives -3, and ~(-3) recovers 2.
		return ~minIndex;
	}
}
