/*
 * Queues event values from any thread and delivers them to subscribers during the Unity-thread
 * update. A value queued on the main thread is delivered at once. The struct variant queues values
 * as given. The pooled variant queues a pooled clone of each value, which is returned to the pool
 * after delivery or when the queue is flushed.
 */
using System;
using System.Collections.Generic;
using UniRx;

public static class UnityThreadEvent
{
    public static UnityThreadEvent<T> CreateForValueType<T>(int initialCapacity, IConvertible renderingOrder = null) where T: struct
    {
        return new ValueTypeUnityThreadEvent<T>(initialCapacity, (int) (renderingOrder ?? 0));
    }

    public static UnityThreadEvent<T> CreateForReferenceType<T>(int initialCapacity, IConvertible renderingOrder = null, bool growIfNeeded = true) where T: class, IAllocationFreeCloneable<T>, new()
    {
        return new CloneableUnityThreadEvent<T>(initialCapacity, growIfNeeded, (int) (renderingOrder ?? 0));
    }
}

public abstract class UnityThreadEvent<T> : UnityThreadSynced<T>
{
    protected readonly Queue<T> PendingEvents;

    protected abstract T ReserveValue(T value);

    protected UnityThreadEvent(int initialCapacity, int renderingOrder)
        : base(renderingOrder)
    {
        PendingEvents = new Queue<T>(initialCapacity);
    }

    /// <summary>
    /// The value is copied, or cloned into a pooled object, under the queue lock. On the main
    /// thread, Run then delivers every pending event right away, including ones queued earlier from
    /// other threads.
    /// </summary>
    public void QueueEvent(T value = default(T))
    {
        lock (PendingEvents)
        {
            PendingEvents.Enqueue(ReserveValue(value));
        }
        if (MainThreadDispatcher.IsInMainThread)
        {
            Run(0);
        }
    }

    /// <summary>
    /// Drops pending events without delivering them and releases each one through FreeValue.
    /// </summary>
    public void FlushEvents()
    {
        lock (PendingEvents)
        {
            while (PendingEvents.Count > 0)
            {
                FreeValue(PendingEvents.Dequeue());
            }
        }
    }

    /// <summary>
    /// Events are popped one at a time in FIFO order; the render count is ignored.
    /// </summary>
    protected sealed override bool PopValue(out T value, int dummy)
    {
        lock (PendingEvents)
        {
            if (PendingEvents.Count > 0)
            {
                value = PendingEvents.Dequeue();
                return true;
            }
            value = default(T);
            return false;
        }
    }
}

class ValueTypeUnityThreadEvent<T> : UnityThreadEvent<T>
{
    internal ValueTypeUnityThreadEvent(int initialCapacity, int renderingOrder) : base(initialCapacity, renderingOrder)
    {
    }

    protected override T ReserveValue(T value)
    {
        return value;
    }

    protected override void FreeValue(T value)
    {
        // do nothing
    }
}

class CloneableUnityThreadEvent<T> : UnityThreadEvent<T> where T: class, IAllocationFreeCloneable<T>, new()
{
    private readonly ObjectPool<T> pool;

    internal CloneableUnityThreadEvent(int initialCapacity, bool growIfNeeded, int renderingOrder)
        : base(initialCapacity, renderingOrder)
    {
        pool = new ObjectPool<T>(initialCapacity, growIfNeeded);
    }

    /// <summary>
    /// Cloning means later changes by the caller to the passed object do not alter the queued
    /// event.
    /// </summary>
    protected override T ReserveValue(T value)
    {
        var pooledValue = pool.Reserve();
        value.CloneTo(pooledValue);
        return pooledValue;
    }

    protected override void FreeValue(T value)
    {
        pool.Return(value);
    }
}
