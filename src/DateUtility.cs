using System;
using System.Globalization;

/// <summary>
/// Date helpers for the server's ISO 8601 timestamps (e.g. "2026-12-13T12:00:00Z" or
/// "2026-12-13T12:00:00.000+01:00"), always compared in UTC.
/// </summary>
public static class DateUtility
{
    /// <summary>The clock the subscription checks compare with: the machine's time, in UTC.</summary>
    public static DateTime UtcNow()
    {
        return DateTime.UtcNow;
    }

    /// <summary>
    /// Parses an ISO 8601 date or date-time into UTC. A text without an offset is taken as UTC.
    /// Returns false (and DateTime.MinValue) for anything else.
    /// </summary>
    public static bool TryParseIso8601(string text, out DateTime utc)
    {
        utc = DateTime.MinValue;
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }

        DateTime parsed;
        if (!DateTime.TryParse(text, CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out parsed))
        {
            return false;
        }

        utc = DateTime.SpecifyKind(parsed, DateTimeKind.Utc);
        return true;
    }
}
