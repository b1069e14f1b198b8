using System;
using System.Globalization;
using UnityEngine;

#region Various date-time formatting constants and helper methods

/// <summary>
/// Centralized formatting of dates.
///
/// One should aim to use this ApiTimeFormat for all timestamps.
/// If your time is relative to the phone locale, just use the regular DateTime.ToString(format) method.
///
/// You can use the string output to create PlayFab TimeSpans:
///   https://docs.microsoft.com/en-us/dotnet/standard/base-types/custom-date-and-time-format-strings
///   https://api.playfab.com/documentation/client#method-GetTitleInternalDataResult
/// </summary>
public static class RestApiTime
{
    /// <summary>
    /// T and Z are not format specifiers and appear literally; HH is the 24-hour hour.
    /// </summary>
    private const string ApiTimeFormat = "yyyy-MM-ddTHH:mm:ssZ";

    /// <summary>
    /// Get the current date and time in the UTC timezone.
    /// </summary>
    /// <returns>The time now.</returns>
    public static DateTime UtcTimeNow()
    {
        return DateTime.UtcNow;
    }

    /// <summary>
    /// Get the time string appropriately formatted for the REST API.
    /// Always in UTC timezone.
    /// </summary>
    public static string UtcTimeNowString()
    {
        DateTime utcTimeNow = UtcTimeNow();
        return UtcTimeToString(utcTimeNow);
    }

    /// <summary>
    /// Convert the given UTC time as a string appropriately formatted for the REST API.
    ///
    /// REST API times is in UTC timezone, so pass in a UTC time
    /// and this function will output the string of the time appropriately formatted.
    /// </summary>
    public static String UtcTimeToString(DateTime utcTime)
    {
        // The value is formatted as given, so a local-kind time is not converted and still gets
        // the Z. The invariant culture keeps the calendar and separators the parsers below expect.
        return utcTime.ToString(ApiTimeFormat, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Parse a string to see if it matches the format in the REST API.
    /// </summary>
    public static bool CommonTryParseUtcTimeString(String utcTimeString, out DateTime utcTime)
    {
        // AdjustToUniversal keeps the result in UTC. Returns false for null or mismatched input,
        // leaving utcTime at its default.
        return DateTime.TryParseExact(utcTimeString,
                ApiTimeFormat,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal,
                out utcTime);
    }

    /// <summary>
    /// Parse a string to see if it matches the format in the REST API.
    ///
    /// The time is assumed to be in UTC timezone.
    /// </summary>
    public static bool PlayfabTryParseUtcTimeString(String playfabUtcTimeString, out DateTime utcTime)
    {
        // AssumeUniversal without AdjustToUniversal returns the time converted to local time,
        // unlike the method above.
        return DateTime.TryParseExact(playfabUtcTimeString,
                ApiTimeFormat,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal,
                out utcTime);
    }

    /// <summary>
    /// Helper to reformat a REST API-compatible time string into an arbitrary format.
    /// Useful for formatting in the local time zone for display purposes.
    /// </summary>
    public static string ReformatTimeString(string apiTimeString, string outputFormat)
    {
        DateTime time;
        if (PlayfabTryParseUtcTimeString(apiTimeString, out time))
        {
            return time.ToString(outputFormat);
        }
        // Input that does not parse is returned unchanged.
        return apiTimeString;
    }
}

#endregion
