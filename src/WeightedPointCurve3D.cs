/*
 * Keeps 3D points sorted by time and maps a time to a position by linear interpolation between the
 * two points that surround it. Add inserts each point at its binary-search slot, so the list stays
 * ordered and GetPosition can search it. A single static key is reused for every search.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class WeightedPointCurve3D : ITimeToPosition<Vector3>
{
	public List<WeightedVector3Point> points;

	private static WeightedVector3Point weightedSearchKey;

	public WeightedPointCurve3D() : base()
	{
		points = new List<WeightedVector3Point>();
		weightedSearchKey = new WeightedVector3Point(TimeSpan.Zero, Vector3.zero);
	}

	public void Clear()
	{
		points.Clear();
	}

	public void Add(WeightedVector3Point point)
	{
		// For equal times, BinarySearch returns one matching index and the new point is inserted
		// there, before that match. A miss returns the complement of the insertion point, which is
		// undone below.
		int index = points.BinarySearch(point);

		if (index < 0)
			index = ~index;

		points.Insert(index, point);
	}

	public void AddMany(IEnumerable<WeightedVector3Point> newPoints)
	{
		foreach (var point in newPoints)
		{
			Add(point);
		}
	}

	public Vector3 GetPosition(TimeSpan time)
	{
		int aboveN;

		int lowerBoundIndex = GetIndicesWhichTimeBetween(time, out aboveN);

		// Times before the first point give index -1, and the zero vector is returned.
		if (lowerBoundIndex < 0)
			return Vector3.zero;

		var interval = TimeRange.FromStartAndEnd(points[lowerBoundIndex].time, points[aboveN].time);
		// alpha is the fraction of the way from the lower point's time to the upper point's time.
		// For example, 3 s between points at 2 s and 6 s gives 0.25.
		float alpha = (float)interval.PositionToFractionOfRange(time);

		var position = Interpolate(points[lowerBoundIndex].position, points[aboveN].position, alpha);

		return position;
	}

	/// <summary> Finds the index of the point at or before time. The returned belowN may be &lt; 0 if
	/// time &lt; points[0].time; points[belowN].time &lt;= time &lt; points[aboveN].time. aboveN is always belowN + 1 </summary>
	public int GetIndicesWhichTimeBetween(TimeSpan time, out int aboveN)
	{
		// The shared key's time is overwritten before each search. Only time is compared, so the
		// key's position doesn't matter.
		var searchPoint = weightedSearchKey as WeightedVector3Point;
		searchPoint.time = time;

		int index = points.BinarySearch(searchPoint);
		aboveN = ~index;

		// if time exactly matches a point, belowN is its index; otherwise belowN = aboveN - 1
		int belowN = aboveN - 1;

		if (index >= 0)
		{
			belowN = index;
			aboveN = belowN + 1;
		}

		return belowN;
	}

	public static Vector3 Interpolate(Vector3 firstValue, Vector3 secondValue, float alpha)
	{
		var diff = secondValue - firstValue;
		return firstValue + alpha * diff;
	}

	public static float GetIntervalFraction(TimeSpan fractionTime, TimeSpan firstTime, TimeSpan secondTime)
	{
		var timeSince = fractionTime - firstTime;
		var interval = secondTime - firstTime;

		return (float)(timeSince.TotalSeconds / interval.TotalSeconds);
	}

	public class WeightedVector3Point : IComparable<WeightedVector3Point>
	{
		public TimeSpan time;
		public Vector3 position;

		public WeightedVector3Point(TimeSpan time, Vector3? position)
		{
			this.time = time;
			// A null position is stored as the zero vector.
			this.position = position.HasValue ? position.Value : Vector3.zero;
		}

		public int CompareTo(WeightedVector3Point other)
		{
			return time.CompareTo(other.time);
		}
	}
}
