using System;

namespace IntervalTree
{
    /// <summary>
    /// A half-open interval [Start, End) carrying the object it stands for and that object's index
    /// in its source list.
    /// </summary>
    public class Interval<T> where T : IComparable<T>
    {
        public readonly T Start;
        public readonly T End;
        public readonly object ObjectRef;
        public readonly int Index;

        public Interval(T start, T end, object objectRef, int index)
        {
            Start = start;
            End = end;
            ObjectRef = objectRef;
            Index = index;
        }

        /// <summary>
        /// Start is inside, End is not.
        /// </summary>
        public bool Contains(T point)
        {
            return Start.CompareTo(point) <= 0 && point.CompareTo(End) < 0;
        }
    }
}
