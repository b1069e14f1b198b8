/*
 * Lets any thread edit a sorted keyed list under a lock, and hands Unity-thread subscribers a
 * snapshot copy once per change. The factory methods pick a plain KeyedList for struct values and
 * a CloneableKeyedList for pooled reference values. A null rendering order becomes 0.
 */
using System;

public static class UnityThreadDictionary
{
    public static UnityThreadDictionary<TKey, TValue> CreateForValueType<TKey, TValue>(int initialCapacity = 0, IConvertible renderingOrder = null)
        where TKey : struct, IComparable<TKey>
        where TValue : struct
    {
        return new ValueTypeUnityThreadDictionary<TKey, TValue>((int)(renderingOrder ?? 0), initialCapacity);
    }

    public static UnityThreadDictionary<TKey, TValue> CreateForReferenceType<TKey, TValue>(int initialCapacity = 0, IConvertible renderingOrder = null)
        where TKey : struct, IComparable<TKey>
        where TValue : class, IAllocationFreeCloneable<TValue>, new()
    {
        return new CloneableUnityThreadDictionary<TKey, TValue>((int)(renderingOrder ?? 0), initialCapacity);
    }
}

public abstract class UnityThreadDictionary<TKey, TValue> : UnityThreadSynced<KeyedList<TKey, TValue>>
    where TKey : struct, IComparable<TKey>
{
    private readonly KeyedList<TKey, TValue> data;
    private readonly KeyedList<TKey, TValue> dataCopy;
    private volatile bool dataChanged;

    protected UnityThreadDictionary(int renderingOrder, Func<KeyedList<TKey, TValue>> createKeyedList) : base(renderingOrder)
    {
        data = createKeyedList();
        dataCopy = createKeyedList();
    }

    /// <summary>
    /// The updater runs under the lock that PopValue also takes, so a snapshot is never cloned
    /// while an edit is halfway done.
    /// </summary>
    public void Update(Action<KeyedList<TKey, TValue>> updater)
    {
        lock (data)
        {
            updater(data);
            dataChanged = true;
        }
    }

    /// <summary>
    /// Returns true only when data changed since the last snapshot, so subscribers see each change
    /// once rather than every frame. The checked flag is read before the lock is taken; it is reset
    /// only while the lock is held.
    /// </summary>
    protected override bool PopValue(out KeyedList<TKey, TValue> value, int renderCount)
    {
        if (!dataChanged)
        {
            value = null;
            return false;
        }

        lock (data)
        {
            data.CloneTo(dataCopy);
            dataChanged = false;
        }
        // The same dataCopy instance is handed out every time and overwritten on the next change,
        // so observers must not keep it past OnNext.
        value = dataCopy;
        return true;
    }

    /// <summary>
    /// Nothing is freed because dataCopy is reused for the next snapshot.
    /// </summary>
    protected override void FreeValue(KeyedList<TKey, TValue> value)
    {
        // nop
    }
}

class ValueTypeUnityThreadDictionary<TKey, TValue> : UnityThreadDictionary<TKey, TValue> where TKey: struct, IComparable<TKey> where TValue: struct
{
    public ValueTypeUnityThreadDictionary(int renderingOrder, int initialCapacity) : base(renderingOrder, () => new KeyedList<TKey, TValue>(initialCapacity)) { }
}

class CloneableUnityThreadDictionary<TKey, TValue> : UnityThreadDictionary<TKey, TValue> where TKey: struct, IComparable<TKey> where TValue: class, IAllocationFreeCloneable<TValue>, new()
{
    public CloneableUnityThreadDictionary(int renderingOrder, int initialCapacity) : base(renderingOrder, () => new CloneableKeyedList<TKey, TValue>(initialCapacity)) { }    
}
