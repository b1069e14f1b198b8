using System;
using System.Collections.Generic;

/// <summary>
/// Keeps made items (list rows, bars, sprites) for reuse: Get hands out an idle one or makes a new
/// one with the factory; Return takes one back. With a maximum above 0, no more than that many
/// items are ever made and Get answers null once all are out. Callers switch items on and off.
/// </summary>
public class Pool<T> where T : class
{
    private readonly Func<T> factory;
    private readonly int maxCount;
    private readonly Stack<T> idle = new Stack<T>();
    private int madeCount;

    public Pool(Func<T> factory, int initialCount = 0, int maxCount = 0)
    {
        this.factory = factory;
        this.maxCount = maxCount;
        for (int i = 0; i < initialCount; i++)
        {
            idle.Push(Make());
        }
    }

    /// <summary>The number of idle items kept.</summary>
    public int ItemCount
    {
        get { return idle.Count; }
    }

    public T Get()
    {
        if (idle.Count > 0)
        {
            return idle.Pop();
        }
        if (maxCount > 0 && madeCount >= maxCount)
        {
            return null;
        }
        return Make();
    }

    public void Return(T item)
    {
        idle.Push(item);
    }

    /// <summary>Takes one idle item out of the pool for good (e.g. to destroy it).</summary>
    public T RemoveOne()
    {
        madeCount--;
        return idle.Pop();
    }

    private T Make()
    {
        madeCount++;
        return factory();
    }
}
