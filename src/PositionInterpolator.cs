/*
 * Piecewise-linear interpolation of 3D positions over time. Points are kept sorted by time as they
 * are added. A lookup binary-searches for the two points around a time and blends linearly between
 * them. Past the last point it holds the last position, and before the first point or on an empty
 * list it returns the zero vector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PositionInterpolator : Interpolator<Vector3>
{
    public class PositionPoint : IComparable<PositionPoint>
    {
        public TimeSpan time;
        public Vector3 position;

        public PositionPoint(TimeSpan time, Vector3 position)
        {
            this.time = time;
            this.position = position;
        }

        public int CompareTo(PositionPoint other)
        {
            return this.time.CompareTo(other.time);
        }
    }

    public List<PositionPoint> points;
    /// <summary>
    /// This static search key is shared by every instance and is recreated by each constructor.
    /// GetLeadingPointIndex overwrites its time before each search.
    /// </summary>
    private static PositionPoint dummyPosition;

    public PositionInterpolator()
    {
        points = new List<PositionPoint>();
        dummyPosition = new PositionPoint(TimeSpan.Zero, Vector3.zero);
    }

    public void Clear()
    {
        points.Clear();
    }

    public void AddPoint(PositionPoint pointToAdd)
    {
        // For a duplicate time, BinarySearch returns one of the matching indices and the new point
        // is inserted there, among the points with equal time.
        int index = points.BinarySearch(pointToAdd);

        if (index < 0)
        {
            // The complement of a negative result is the index of the first point with a later
            // time, so inserting there keeps the list sorted.
            index = ~index;
        }

        points.Insert(index, pointToAdd);
    }

    public Vector3 GetPosition(TimeSpan time)
    {
        int j;
        int i = GetLeadingPointIndex(time, out j);

        if (i < 0)
        {
            return Vector3.zero;
        }

        if (j >= points.Count)
        {
            // A time at or after the last point has no trailing point; hold the last position.
            return points[i].position;
        }

        TimeRange timeRange = TimeRange.FromStartAndEnd(points[i].time, points[j].time);
        float progress = (float)timeRange.PositionToFractionOfRange(time);
        var currentPosition = Interpolate(points[i].position, points[j].position, progress);
        return currentPosition;
    }

    /// <summary>
    /// Example with points at 0 s, 2 s and 4 s: a time of 3 s is not found and p is ~2, so trailing
    /// is 2 and leading is 1. An exact hit at 2 s gives leading 1 and trailing 2. A time of -1 s
    /// gives leading -1, which GetPosition turns into zero.
    /// </summary>
    public int GetLeadingPointIndex(TimeSpan time, out int trailingPointIndex)
    {
        dummyPosition.time = time;

        int p = points.BinarySearch(dummyPosition);
        trailingPointIndex = ~p;
        int leadingPointIndex = trailingPointIndex - 1;

        if (p >= 0)
        {
            leadingPointIndex = p;
            trailingPointIndex = leadingPointIndex + 1;
        }

        return leadingPointIndex;
    }

    public static Vector3 Interpolate(Vector3 first, Vector3 second, float progress)
    {
        Vector3 diff = second - first;
        return first + progress * diff;
    }

    public static float GetProgress(TimeSpan time, TimeSpan relativeStart, TimeSpan relativeEnd)
    {
        var dt = time - relativeStart;
        var totalDt = relativeEnd - relativeStart;
        return (float)(dt.TotalSeconds / totalDt.TotalSeconds);
    }
}
