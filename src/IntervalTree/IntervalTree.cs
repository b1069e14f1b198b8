using System;
using System.Collections.Generic;
using System.Linq;

namespace IntervalTree
{
    /// <summary>
    /// A static interval tree over a fixed set of intervals: the intervals are sorted by start and
    /// kept in an array that is read as a balanced binary tree (the middle of each range is its
    /// root); each node also records the largest end in its subtree, so a search skips subtrees
    /// that end before the point.
    /// </summary>
    public class IntervalTree<T> where T : IComparable<T>
    {
        readonly Interval<T>[] sorted;
        readonly T[] maxEnd;

        public IntervalTree(IEnumerable<Interval<T>> intervals)
        {
            sorted = intervals
                .Select((interval, order) => new { interval, order })
                .OrderBy(x => x.interval.Start)
                .ThenBy(x => x.order)
                .Select(x => x.interval)
                .ToArray();
            maxEnd = new T[sorted.Length];
            if (sorted.Length > 0)
            {
                BuildMaxEnd(0, sorted.Length - 1);
            }
        }

        /// <summary>
        /// The intervals that contain the point (Start &lt;= point &lt; End), ordered by start.
        /// </summary>
        public List<Interval<T>> Search(T point)
        {
            var result = new List<Interval<T>>();
            Search(0, sorted.Length - 1, point, result);
            return result;
        }

        T BuildMaxEnd(int lo, int hi)
        {
            int mid = lo + (hi - lo) / 2;
            T max = sorted[mid].End;
            if (lo < mid)
            {
                max = Max(max, BuildMaxEnd(lo, mid - 1));
            }
            if (mid < hi)
            {
                max = Max(max, BuildMaxEnd(mid + 1, hi));
            }
            maxEnd[mid] = max;
            return max;
        }

        void Search(int lo, int hi, T point, List<Interval<T>> result)
        {
            if (lo > hi)
            {
                return;
            }
            int mid = lo + (hi - lo) / 2;
            if (maxEnd[mid].CompareTo(point) <= 0)
            {
                // Every interval below this node ends at or before the point.
                return;
            }
            Search(lo, mid - 1, point, result);
            if (sorted[mid].Start.CompareTo(point) > 0)
            {
                // This node and everything to its right start after the point.
                return;
            }
            if (sorted[mid].Contains(point))
            {
                result.Add(sorted[mid]);
            }
            Search(mid + 1, hi, point, result);
        }

        static T Max(T a, T b)
        {
            return a.CompareTo(b) >= 0 ? a : b;
        }
    }
}
