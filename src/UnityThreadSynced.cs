/*
 * Keeps a static registry of instances sorted by rendering order; each Update call runs them in
 * that order. The generic subclass turns each Run into a loop that pops values from the concrete
 * type, hands each value to every live observer, and then frees it. Subscriptions are disposed by
 * marking them only; marked subscriptions are removed from the observer list during the next Run
 * that delivers a value.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UniRx;

public abstract class UnityThreadSynced : IDisposable
{
    /// <summary>
    /// Incremented once per Update call and passed to every Run, so all subscribers in one pass see
    /// the same count.
    /// </summary>
    private static int renderCount;
    
    private static readonly List<UnityThreadSynced> Subscribers = new List<UnityThreadSynced>();

    private readonly int renderingOrder;
    private bool isDisposed;

    /** @brief Call method to let subscribers know a value is ready.
     */
    protected abstract void Run(int renderCount);

    protected UnityThreadSynced(int renderingOrder)
    {
        this.renderingOrder = renderingOrder;
        lock (Subscribers)
        {
            Subscribers.Add(this);
            // The list is re-sorted on each registration so Update runs lower orders first; orders
            // 2, -1 and 5 run as -1, 2 and 5.
            Subscribers.Sort(CompareSubscribersByOrder);
        }
    }

    /// <summary>
    /// Runs every registered instance while holding the registry lock, so no instance can be
    /// registered or disposed until the pass ends.
    /// </summary>
    public static void Update()
    {
        renderCount++;
        lock (Subscribers)
        {
            for (var i = 0; i < Subscribers.Count; i++)
            {
                Subscribers[i].Run(renderCount);
            }
        }
    }

    /// <summary>
    /// Only removes the instance from the registry; its queued values and observers are left as
    /// they are.
    /// </summary>
    public void Dispose()
    {
        if (!isDisposed)
        {
            isDisposed = true;
            lock (Subscribers)
            {
                Subscribers.Remove(this);
            }
        }
    }
    
    private static int CompareSubscribersByOrder(UnityThreadSynced subscriber1, UnityThreadSynced subscriber2)
    {
        return subscriber1.renderingOrder - subscriber2.renderingOrder;        
    }
}

public abstract class UnityThreadSynced<T> : UnityThreadSynced, UniRx.IObservable<T>
{
    /// <summary>
    /// Counts live subscriptions and is changed with Interlocked, because Subscription objects can
    /// be made and disposed on any thread.
    /// </summary>
    private int observerCount;

    protected abstract bool PopValue(out T value, int renderCount);

    protected abstract void FreeValue(T value);

    private readonly List<ObserverRecord> subscribers = new List<ObserverRecord>();

    protected UnityThreadSynced(int renderingOrder) : base(renderingOrder)
    {
    }

    public IDisposable Subscribe(UniRx.IObserver<T> observer)
    {
        return new Subscription(this, observer);
    }

    public bool HasSubscribers()
    {
        return observerCount > 0;
    }

    /// Will be called from render loop, so should only be called from mono method involved in rendering (Update, OnWillRenderObject, OnGUI, ...)
    protected sealed override void Run(int renderCount)
    {
        lock (subscribers)
        {
            T value;
            while (PopValue(out value, renderCount))
            {
                // Marked records are removed here, inside the observer-list lock, and the index
                // advances only after an observer has been called.
                for (var i = 0; i < subscribers.Count; )
                {
                    var subscriber = subscribers[i];
                    if (subscriber.MarkedForRemoval)
                    {
                        subscribers.RemoveAt(i);
                    }
                    else
                    {
                        subscriber.Observer.OnNext(value);
                        i++;
                    }
                }
                // The value is freed after every observer has received it, so pooled values must
                // not be used after OnNext returns.
                FreeValue(value);
            }
        }
    }

    private class ObserverRecord
    {
        public UniRx.IObserver<T> Observer { get; set; }
        public bool MarkedForRemoval { get; set; }
    }

    private class Subscription : IDisposable
    {
        private readonly UnityThreadSynced<T> parent;
        private readonly ObserverRecord record;

        internal Subscription(UnityThreadSynced<T> parent, UniRx.IObserver<T> observer)
        {
            this.parent = parent;
            Interlocked.Increment(ref parent.observerCount);

            record = new ObserverRecord
            {
                Observer = observer
            };

            lock (parent.subscribers)
            {
                parent.subscribers.Add(record);
            }
        }

        /// <summary>
        /// Disposing twice throws ObjectDisposedException. Only the flag is set here; the record
        /// stays in the list until Run skips and removes it.
        /// </summary>
        public void Dispose()
        {
            if (record.MarkedForRemoval)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            GC.SuppressFinalize(this);
            record.MarkedForRemoval = true;
            Interlocked.Decrement(ref parent.observerCount);
        }
    }
}
