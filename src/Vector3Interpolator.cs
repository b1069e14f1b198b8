using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Positions at points in time (the ball's path over the tab), kept sorted by time, and the
/// linear blend between two of them.
/// </summary>
public class Vector3Interpolator
{
    public struct Sample
    {
        public readonly TimeSpan time;
        public readonly Vector3 position;
        /// <summary>False for a sample made from a missing position; such samples are not kept.</summary>
        public readonly bool hasPosition;

        public Sample(TimeSpan time, Vector3? position)
        {
            this.time = time;
            this.position = position.GetValueOrDefault();
            hasPosition = position.HasValue;
        }
    }

    public readonly List<Sample> points = new List<Sample>();

    public void Clear()
    {
        points.Clear();
    }

    /// <summary>Adds the sample in time order; a sample at the time of another goes after it.</summary>
    public void Add(Sample sample)
    {
        if (!sample.hasPosition)
        {
            return;
        }
        int index = points.Count;
        while (index > 0 && points[index - 1].time > sample.time)
        {
            index--;
        }
        points.Insert(index, sample);
    }

    /// <summary>Adds every sample that has a position.</summary>
    public void Assign(IEnumerable<Sample> samples)
    {
        foreach (var sample in samples)
        {
            Add(sample);
        }
    }

    /// <summary>
    /// The last sample at or before the time; upper is the one after it (points.Count when there
    /// is none). Before the first sample both are 0.
    /// </summary>
    public int GetUpperBound(TimeSpan time, out int upper)
    {
        int lower = -1;
        while (lower + 1 < points.Count && points[lower + 1].time <= time)
        {
            lower++;
        }
        upper = lower + 1;
        return Math.Max(lower, 0);
    }

    /// <summary>Where the time lies between from and to, 0 to 1 (0 when they are equal).</summary>
    public static float InverseLerp(TimeSpan time, TimeSpan from, TimeSpan to)
    {
        double span = (to - from).TotalSeconds;
        return span <= 0 ? 0f : Mathf.Clamp01((float)((time - from).TotalSeconds / span));
    }

    public static Vector3 Lerp(Vector3 from, Vector3 to, float t)
    {
        return from + (to - from) * t;
    }
}
