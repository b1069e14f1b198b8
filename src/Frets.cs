using System;

/// <summary>
/// Static methods and values for use with IFrets.
/// </summary>
public static class Frets
{
	/// <summary>
	/// The inactive.
	/// </summary>
	public const sbyte Inactive = -1;

	/// <summary>
	/// Gets the first active string index.
	/// </summary>
	/// <returns>The first active string index.</returns>
	/// <param name="frets">Frets.</param>
	public static int? GetFirstActiveStringIndex(this IFrets frets)
	{
		for (int index = 0; index < frets.Length; index++)
		{
			if (Frets.Inactive != frets[index])
				return index;
		}
		// Null means the set is empty or every string is Inactive.
		return null;
	}

	/// <summary>
	/// Gets the last active string index.
	/// </summary>
	/// <returns>The last active string index.</returns>
	/// <param name="frets">Frets.</param>
	public static int? GetLastActiveStringIndex(this IFrets frets)
	{
		for (int index = frets.Length - 1; index >= 0; index--)
		{
			if (Frets.Inactive != frets[index])
				return index;
		}
		return null;
	}

	/// <summary>
	/// Returns true if <param name="A" /> is equal to <param name="B" />.
	/// </summary>
	public static bool FretsAreEqual(this IFrets A, IFrets B)
	{
		// Different string counts are never equal, even if the shared strings match.
		if (A.Length != B.Length)
			return false;

		for (int index = 0; index < A.Length; index++)
		{
			if (A[index] != B[index])
				return false;
		}
		return true;
	}

	/// <summary>
	/// Determines the smallest defined fret for the frets instance.
	/// </summary>
	/// <returns>The fret number or null if all strings are inactive.</returns>
	/// <param name="frets">Frets.</param>
	public static sbyte? SmallestDefinedFret(this IFrets frets)
	{
		sbyte? smallest = null;
		for (int index = 0; index < frets.Length; index++)
		{
			var fingeringValue = frets[index];
			// Any negative value, not only Inactive, is skipped, so an all-negative or empty set
			// returns null.
			if (fingeringValue < 0)
				continue;

			// Equal frets fall through and reassign the same value, which leaves the result
			// unchanged.
			if (smallest != null && smallest < fingeringValue)
				continue;
			smallest = fingeringValue;
		}
		return smallest;
	}

	/// <summary>
	/// Uniques the identifier.
	/// </summary>
	/// <returns>The identifier.</returns>
	/// <param name="frets">Frets.</param>
	public static long UniqueIdForFrets(this IFrets frets)
	{
		// Each string takes one byte of a 64-bit long, so at most 8 strings fit; for 2 strings
		// with frets 3 and 5, id = 0x0305.
		if (frets.Length > 8)
			throw new ArgumentOutOfRangeException("frets", "Frets.UniqueId supports string count up to 8");

		long id = 0;
		for (int index = 0; index < frets.Length; index++)
		{
			id <<= 8;
			// Casting Inactive (-1) to byte gives 0xFF, so inactive strings still get a distinct
			// byte that no fret 0 to 127 can collide with.
			id |= (byte)frets[index];
		}

		return id;
	}
}
