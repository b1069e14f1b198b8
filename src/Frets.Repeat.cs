/*
 * Extension helpers over IFrets, where each index is a string and the value Inactive (-1) marks an
 * unplayed string: they find the outermost played strings, compare two fret sets, find the lowest
 * fret and pack a whole set into one number.
 */
using System;

public static class Frets
{
    public const sbyte Inactive = -1;

    /// <summary>
    /// Returns the index of the first active element if any.
    /// </summary>
    /// <param name="frets"></param>
    /// <returns>Index or null if not found</returns>
    public static int? GetFirstActiveStringIndex(this IFrets frets)
    {
        for (int thisStringIdx = 0; thisStringIdx < frets.Length; thisStringIdx++)
        {
            // Only exactly -1 counts as inactive; 0 for an open string and any other negative
            // value are treated as active.
            if (frets[thisStringIdx] != Inactive)
            {
                return thisStringIdx;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the index of the last active element if any.
    /// </summary>
    /// <param name="frets"></param>
    /// <returns>Index or null if not found</returns>
    public static int? GetLastActiveStringIndex(this IFrets frets)
    {
        for (int thisStringIdx = frets.Length - 1; thisStringIdx >= 0; thisStringIdx--)
        {
            if (frets[thisStringIdx] != Inactive)
            {
                return thisStringIdx;
            }
        }

        return null;
    }

    public static bool FretsAreEqual(this IFrets thisFrets, IFrets thatFrets)
    {
        // Sets with different string counts are never equal, even when the shared strings match.
        if (thisFrets.Length != thatFrets.Length)
        {
            return false;
        }

        for (int thisStringIdx = 0; thisStringIdx < thisFrets.Length; thisStringIdx++)
        {
            if (thisFrets[thisStringIdx] != thatFrets[thisStringIdx])
            {
                return false;
            }
        }

        return true;
    }

    public static sbyte? SmallestDefinedFret(this IFrets frets)
    {
        sbyte? smallestFret = null;
        for (int thisStringIdx = 0; thisStringIdx < frets.Length; thisStringIdx++)
        {
            sbyte thisFret = frets[thisStringIdx];
            // Negative values are skipped but 0 is kept, so {-1, 0, 3} yields 0 and an
            // all-negative set yields null.
            if (thisFret >= 0 && (smallestFret == null || thisFret < smallestFret))
            {
                smallestFret = thisFret;
            }
        }

        return smallestFret;
    }

    public static long UniqueIdForFrets(this IFrets frets)
    {
        if (frets.Length > 8)
        {
            throw new ArgumentOutOfRangeException(nameof(frets), "Frets.UniqueId supports string count up to 8");
        }

        long uid = 0;
        // Each fret becomes one byte with the first string highest: {3, -1} gives 0x03FF, since -1
        // casts to 0xFF. Eight bytes fill the 64-bit value, hence the limit.
        for (int i = 0; i < frets.Length; i++)
        {
            uid <<= 8;
            uid |=  (byte) frets[i];
        }

        return uid;
    }
}
