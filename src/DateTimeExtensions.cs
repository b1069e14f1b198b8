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

    /// <summary>
    /// How long ago a UTC time was, in words: whole days, else hours, else minutes, each
    /// truncated ("1 day ago", "3 hours ago"); under a minute or in the future, "About a minute ago".
    /// </summary>
    public static string HumanizeUTC(this DateTime utcTime)
    {
        TimeSpan age = DateTime.UtcNow - utcTime;
        if (age.TotalDays >= 1) return Plural(age.Days, "day") + " ago";
        if (age.TotalHours >= 1) return Plural(age.Hours, "hour") + " ago";
        if (age.TotalMinutes >= 1) return Plural(age.Minutes, "minute") + " ago";
        return "About a minute ago";
    }

    static string Plural(int count, string noun)
    {
        return count + " " + noun + (count == 1 ? string.Empty : "s");
    }
}
