/*
 * Compares two lists element by element by index, without creating enumerators.
 */
using System.Collections.Generic;

public static class SequenceUtilities
{
    /// <summary>
    /// Similar to System.Enumerable.SequenceEqual but avoids allocating an enumerator.
    /// </summary>
    public static bool ElementsEqual<T>(IList<T> first, IList<T> second) where T : System.IComparable
    {
        var count = first.Count;
        // Lengths are compared first, so indexing second never runs past its end.
        if (count != second.Count) { return false; }
        for (int i = 0, n = count; i < n; ++i)
        {
            // Equality means CompareTo returns 0, and a null element in first throws.
            if (first[i].CompareTo(second[i]) != 0) { return false; }
        }
        return true;
    }
}
