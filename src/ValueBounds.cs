/*
 * Holds a lower and upper bound that widen to take in each value passed to AddToRange; values
 * already inside change neither bound.
 */
using UnityEngine;

public class ValueBounds<T> where T : System.IComparable
{
    public ValueBounds(T lower, T upper)
    {
        LowerBound = lower;
        UpperBound = upper;
    }

    public T LowerBound { get; private set; }

    public T UpperBound { get; private set; }

    public void AddToRange(T value)
    {
        if (value.CompareTo(LowerBound) < 0)
            LowerBound = value;
        if (value.CompareTo(UpperBound) > 0)
            UpperBound = value;
    }
}
