/*
 * Semitones to frequency ratio: 12 gives 2, −12 gives 0.5.
 */
using System;

public static class PitchUtility
{
    public static double RatioFromSemitones(double value)
    {
        return Math.Pow(2, value / 12);
    }
}
