using System;

/// <summary>
/// Time conversions for the server's query parameters.
/// </summary>
public static class TimeUtil
{
    /// <summary>
    /// Whole seconds since 1970-01-01 00:00 UTC (a local time is converted to UTC first).
    /// </summary>
    public static long ToUnixTimeSeconds(DateTime time)
    {
        return (long)Math.Floor(time.ToTimeSpanSinceEpoch().TotalSeconds);
    }
}
