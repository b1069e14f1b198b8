using System;

/// <summary>
/// Conversions of DateTime values used for request timing.
/// </summary>
public static class DateTimeExtensions
{
    static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Time elapsed since 1970-01-01 00:00 UTC. A local time is converted to UTC first.
    /// </summary>
    public static TimeSpan ToTimeSpanSinceEpoch(this DateTime dateTime)
    {
        var utc = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime;
        return utc - Epoch;
    }
}
