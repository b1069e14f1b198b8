/*
 * Lazy sequence helpers: pairwise combining of two sequences, wrapping one value as a sequence
 * (used by Append and Prepend), an endless generator, concatenation that tolerates null inputs,
 * and dictionary-first merging. The iterator methods run nothing until they are enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class EnumerableExtensions
{
	public static IEnumerable<TResult> ZipWith<T1, T2, TResult>(
		this IEnumerable<T1> first, IEnumerable<T2> second, Func<T1, T2, TResult> selector)
	{
		using (var e1 = first.GetEnumerator())
		using (var e2 = second.GetEnumerator())
			while (e1.MoveNext() && e2.MoveNext())
				yield return selector(e1.Current, e2.Current);
	}

	public static IEnumerable<TResult> ZipWith<T1, T2, TResult>(
		this IEnumerable<T1> first, IEnumerable<T2> second, Func<T1, T2, int, TResult> selector)
	{
		using (var e1 = first.GetEnumerator())
		using (var e2 = second.GetEnumerator())
		{
			int index = 0;
			while (e1.MoveNext() && e2.MoveNext())
				yield return selector(e1.Current, e2.Current, index++);
		}
	}

	public static IEnumerable<T> ToEnumerable<T>(this T value)
	{
		yield return value;
	}

	public static IEnumerable<T> Append<T, U>(this IEnumerable<T> enumerable, U value) where U : T
	{
		// The cast to T makes ToEnumerable return an IEnumerable<T>, which Concat can join.
		return enumerable.Concat(((T)value).ToEnumerable());
	}

	public static IEnumerable<T> Prepend<T, U>(this IEnumerable<T> enumerable, U value) where U : T
	{
		return ((T)value).ToEnumerable().Concat(enumerable);
	}

	public static IEnumerable<T> Generate<T>(T initialValue, Func<T, T> nextGenerator)
	{
		// Never ends, so callers must bound it, e.g. with Take; Generate(1, x => x * 2) yields 1,
		// 2, 4, 8 and so on.
		while (true)
		{
			yield return initialValue;
			initialValue = nextGenerator(initialValue);
		}
	}

	public static IEnumerable<T> SafeConcat<T>(this IEnumerable<T> first, IEnumerable<T> second)
	{
		if (first != null && second != null) return first.Concat(second);
		if (first == null && second == null) return Enumerable.Empty<T>();
		// Exactly one argument is null at this point, so the other is returned unchanged.
		return first ?? second;
	}

	public static IEnumerable<KeyValuePair<TKey, TValue>> MergeWith<TKey, TValue>(this IDictionary<TKey, TValue> primary, IEnumerable<KeyValuePair<TKey, TValue>> secondary)
	{
		foreach (KeyValuePair<TKey, TValue> source in primary)
			yield return source;
		// Only primary is checked, so keys in primary win, while repeated keys within secondary
		// are all yielded.
		foreach (KeyValuePair<TKey, TValue> source in secondary)
			if (!primary.ContainsKey(source.Key))
				yield return source;
	}
}
