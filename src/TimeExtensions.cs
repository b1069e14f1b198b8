/*
 * TimeSpan helpers for scaling, weighted averaging, clamping and min/max. They also convert
 * between TimeSpan and float or double seconds, milliseconds and sample counts, and loosely parse
 * objects into TimeSpans. Conversions to TimeSpan go through ticks, at 10,000,000 per second, with
 * fractional ticks truncated toward zero.
 */
using System;

/// <summary>
/// Helper methods for timespan and timing. 
/// For the most part they mimic existing extension methods used with float and double time in seconds.
/// </summary>
public static class TimeExtensions
{
    #region Basic modification methods

    public static TimeSpan ScaleBy(this TimeSpan timeSpan, double scale)
    {
        // The tick product is cast to long, truncating toward zero, so 100 ticks scaled by 0.333
        // gives 33.
        return TimeSpan.FromTicks((long)(timeSpan.Ticks * scale));
    }

    public static TimeSpan Average(this TimeSpan firstTimeSpan, TimeSpan secondTimeSpan, double weightForFirst = 0.5)
    {
        double weightSecond = 1.0 - weightForFirst;
        // The second weight is always 1 minus the first, so 0.25 with 4 s and 8 s gives 1 + 6 = 7
        // s. A weight outside 0 to 1 extrapolates.
        return TimeSpan.FromTicks((long)(weightForFirst * firstTimeSpan.Ticks + weightSecond * secondTimeSpan.Ticks));
    }

    public static TimeSpan ClampToPositive(this TimeSpan timeSpan)
    {
        // Negative spans become zero; zero and positive spans are returned unchanged.
        return timeSpan.ClampBelow(TimeSpan.Zero);
    }

    public static TimeSpan ClampBelow(this TimeSpan timeSpan, TimeSpan lowerLimit)
    {
        return (timeSpan > lowerLimit) ? timeSpan : lowerLimit;
    }

    public static TimeSpan ClampAbove(this TimeSpan timeSpan, TimeSpan upperLimit)
    {
        return (timeSpan < upperLimit) ? timeSpan : upperLimit;
    }

    public static TimeSpan Clamp(this TimeSpan timeSpan, TimeSpan minVal, TimeSpan maxVal)
    {
        // The lower bound applies first, so if minVal exceeds maxVal the result is always maxVal.
        return timeSpan.ClampBelow(minVal).ClampAbove(maxVal);
    }

    #endregion

    #region Converting to and from float seconds and samples

    public static float ToSeconds(this TimeSpan timeSpan)
	{
		return (float)timeSpan.TotalSeconds;
	}

    public static int ToSamples(this TimeSpan timeSpan, double samplingRate)
	{
        // Math.Round defaults to round-half-to-even; 0.5 s at 44100 Hz gives 22050 samples.
        return (int)Math.Round(timeSpan.TotalSeconds * samplingRate);
	}

	public static TimeSpan Min(this TimeSpan left, TimeSpan right)
	{
		// Equal spans return left; Max does the same.
		return left <= right ? left : right;
	}

	public static TimeSpan Max(this TimeSpan left, TimeSpan right)
	{
		return left >= right ? left : right;
	}

    /// <summary>
    /// Strings go through TimeSpan.TryParse, so they are read as TimeSpan text and never as bare
    /// seconds. Other objects are converted to double and taken as seconds. Null input and any
    /// failed parse or conversion give null.
    /// </summary>
    public static TimeSpan? InterpretAsTimeSpan(this object obj)
    {
        if (obj == null)
        {
            return null;
        }
        else if (obj is string)
        {
            TimeSpan result;
            if (TimeSpan.TryParse(obj.ToString(), out result))
            {
                return result;
            }
            else
            {
                return null;
            }
        }
        else
        {
            try
            {
                double seconds = System.Convert.ToDouble(obj);
                return seconds.SecondsToTimeSpan();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    #endregion

    #region Convert to and from time, milliseconds etc.

	public static TimeSpan SecondsToTimeSpan(this double time)
	{
		// Uses 10,000,000 ticks per second, so 1.5 gives 15,000,000 ticks.
		return TimeSpan.FromTicks((long)(time * 10000000));
	}

	public static TimeSpan SecondsToTimeSpan(this float time)
	{
		return SecondsToTimeSpan((double)time);
	}

	public static TimeSpan MillisecondsToTimeSpan(this double time)
	{
		// Uses 10,000 ticks per millisecond, so 2.5 gives 25,000 ticks.
		return TimeSpan.FromTicks((long)(time * 10000));
	}

	public static TimeSpan MillisecondsToTimeSpan(this float time)
	{
		return MillisecondsToTimeSpan((double)time);
	}

    public static TimeSpan FromSamplesAndRate(int lengthInSamples, double samplingRate)
    {
        // Example: 22050 samples at 44100 Hz gives 0.5 s, the inverse of ToSamples up to rounding.
        return ((double)lengthInSamples / samplingRate).SecondsToTimeSpan();
    }
    #endregion
}
