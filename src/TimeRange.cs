/*
 * A start-end pair of TimeSpans that plugs into the generic Range helpers for validation,
 * equality, union and intersection. Values come from the two factory methods. Both go through the
 * private constructor, which validates the bounds and derives Duration.
 */
using System;
using System.Runtime.InteropServices;
using Privaren.Utilities;

[StructLayout(LayoutKind.Sequential, Size = 1)]
public struct TimeRange : IRange<TimeSpan>, IEquatable<TimeRange>
{
    /// <summary>
    /// Gives the generic Range helpers a factory plus min, max, add and subtract for TimeSpan.
    /// Union and Intersection need these to build new TimeRange values.
    /// </summary>
    public static readonly Range.Operations<TimeRange, TimeSpan> Operations = new Range.Operations<TimeRange, TimeSpan>(FromStartAndEnd, TimeExtensions.Min, TimeExtensions.Max, (s, d) => s + d, (s, d) => s - d);

    private TimeRange(TimeSpan rangeStart, TimeSpan rangeEnd)
    {
        Range.AssertIsValid(rangeStart, rangeEnd);

        Start = rangeStart;
        End = rangeEnd;
        Duration = rangeEnd - rangeStart;
    }

    public TimeSpan Start { get; private set; }
    public TimeSpan End { get; private set; }
    public TimeSpan Duration { get; private set; }

    public static TimeRange FromStartAndEnd(TimeSpan rangeStart, TimeSpan rangeEnd) => new TimeRange(rangeStart, rangeEnd);
    public static TimeRange FromStartAndDuration(TimeSpan rangeStart, TimeSpan rangeDuration) => new TimeRange(rangeStart, rangeStart + rangeDuration);

    public bool Equals(TimeRange other) => Privaren.Utilities.Range.AreEqual<TimeRange, TimeSpan>(this, other);

    /// <summary>
    /// Example: start 10 s, duration 20 s and position 15 s give 0.25. An empty range returns 0
    /// rather than dividing by zero. Positions outside the range give values below 0 or above 1.
    /// </summary>
    public double PositionToFractionOfRange(TimeSpan position) => Duration == TimeSpan.Zero ? 0 : (position - Start).TotalSeconds / Duration.TotalSeconds;

    /// <summary>
    /// This is the inverse of PositionToFractionOfRange, so a fraction of 0.5 lands at the
    /// midpoint.
    /// </summary>
    public TimeSpan FractionOfRangeToPosition(double fractionOfRange) => Start + Duration.ScaleBy(fractionOfRange);
    public TimeRange Union(TimeRange otherRange, bool allowDisjunctive = false) => Range.Union(this, otherRange, allowDisjunctive, Operations);

    public TimeRange? Intersection(TimeRange otherRange, bool allowEmpty = false) => Range.Intersection(this, otherRange, allowEmpty, Operations);

    public override string ToString() => $"Time range {Start}-{End}";
}
