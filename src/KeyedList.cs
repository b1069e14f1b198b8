/*
 * A map kept as a list of entries sorted ascending by key, looked up by binary search, so each key
 * appears at most once and enumeration follows key order. The virtual Reserve,
 * ReserveUninitialized, Release and ReleaseAll hooks let a subclass control how stored values are
 * made and freed. The base class stores values as given; CloneableKeyedList stores pooled clones
 * and returns them to its pool when they are replaced, removed or cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class KeyedList<TKey, TValue> : IAllocationFreeCloneable<KeyedList<TKey, TValue>>, IEnumerable<KeyValuePair<TKey, TValue>>
    where TKey: IComparable<TKey>
{
    protected readonly List<Entry> Entries;

    public KeyedList(int initialCapacity = 0)
    {
        Entries = new List<Entry>(initialCapacity);
    }

    /// <summary>
    /// The indexer can only set; reading goes through TryGetValue.
    /// </summary>
    public TValue this[TKey key]
    {
        set
        {
            Update(key, value);
        }
    }

    public bool TryGetValue(TKey key, out TValue value)
    {
        var index = GetIndex(key);
        if (index >= 0)
        {
            value = Entries[index].Value;
            return true;
        }
        value = default(TValue);
        return false;
    }

    public void Update(TKey key, TValue value)
    {
        // The value is reserved before the lookup; for an existing key the old stored value is
        // released only after its replacement has been reserved.
        var reservedValue = Reserve(value);
        var index = GetIndex(key);
        if (index < 0)
        {
            // index turns out to be the bitwise complement of the next larger element
            Entries.Insert(~index, new Entry(key, reservedValue));
        }
        else
        {
            Release(Entries[index].Value);
            Entries[index] = new Entry(key, reservedValue);
        }
    }

    /// <summary>
    /// No Reserve or Release happens here: whatever the updater returns is stored as is. For a new
    /// key the updater receives ReserveUninitialized(), which is default(TValue) in the base class
    /// and a pooled object in CloneableKeyedList.
    /// </summary>
    public void UpdateInPlace(TKey key, Func<TValue, TValue> updater)
    {
        var index = GetIndex(key);
        if (index < 0)
        {
            var value = updater(ReserveUninitialized());
            Entries.Insert(~index, new Entry(key, value));
        }
        else
        {
            var value = updater(Entries[index].Value);
            Entries[index] = new Entry(key, value);
        }
    }

    public void Remove(TKey key)
    {
        var index = GetIndex(key);
        if (index >= 0)
        {
            Release(Entries[index].Value);
            Entries.RemoveAt(index);
        }
    }

    public void Clear()
    {
        ReleaseAll();
        Entries.Clear();
    }

    public int Count
    {
        get { return Entries.Count; }
    }

    public int Capacity
    {
        set
        {
            // Setting this below Count makes List throw ArgumentOutOfRangeException.
            Entries.Capacity = value;
        }
    }

    /// <summary>
    /// Returns the index of the key, or the bitwise complement of its insertion point when absent.
    /// For keys 10, 20 and 30, looking up 25 returns ~2.
    /// </summary>
    private int GetIndex(TKey key)
    {
        var entry = new Entry(key, default(TValue));
        return Entries.BinarySearch(entry, EntryByKeyComparer.Instance);
    }

    public void CloneTo(KeyedList<TKey, TValue> destination)
    {
        // Clearing first releases the destination's own stored values.
        destination.Clear();
        // Counting down while indexing with Count minus count visits entries from first to last;
        // with 3 entries it reads indices 0, 1 and 2. Appending without a search keeps the
        // destination sorted, because the source is already sorted.
        for (var count = Entries.Count; count > 0; count--)
        {
            Entry entry = Entries[Entries.Count - count];
            destination.Entries.Add(new Entry(entry.Key, destination.Reserve(entry.Value)));
        }
    }

    /// <summary>
    /// Yields entries in ascending key order. Changing the list while enumerating makes the List
    /// enumerator throw.
    /// </summary>
    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
    {
        foreach (var entry in Entries)
        {
            yield return new KeyValuePair<TKey, TValue>(entry.Key, entry.Value);
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    protected virtual TValue Reserve(TValue value)
    {
        return value;
    }

    protected virtual TValue ReserveUninitialized()
    {
        return default(TValue);
    }

    protected virtual void Release(TValue value)
    {
    }

    protected virtual void ReleaseAll()
    {
    }

    /// <summary>
    /// Compares keys only and ignores values, which lets GetIndex search with an entry that holds
    /// default(TValue).
    /// </summary>
    private class EntryByKeyComparer: IComparer<Entry>
    {
        public static readonly EntryByKeyComparer Instance = new EntryByKeyComparer();
        
        public int Compare(Entry lhs, Entry rhs)
        {
            TKey key = lhs.Key;
            return key.CompareTo(rhs.Key);
        }
    }

    protected struct Entry
    {
        public readonly TKey Key;

        public Entry(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        public TValue Value { get; set; }
    }
}

/// <summary>
/// Stores a pooled copy of every value given to it, so later changes to the caller's object do not
/// affect what is stored.
/// </summary>
public class CloneableKeyedList<TKey, TValue> : KeyedList<TKey, TValue> where TKey: struct, IComparable<TKey> where TValue: class, IAllocationFreeCloneable<TValue>, new()
{
    private readonly ObjectPool<TValue> valuePool;

    public CloneableKeyedList(int initialCapacity = 0) : base(initialCapacity)
    {
        // The second argument is the same flag that UnityThreadEvent passes to ObjectPool as
        // growIfNeeded.
        valuePool = new ObjectPool<TValue>(initialCapacity, true);
    }

    protected override TValue Reserve(TValue value)
    {
        var pooledValue = valuePool.Reserve();
        value.CloneTo(pooledValue);
        return pooledValue;
    }

    protected override TValue ReserveUninitialized()
    {
        return valuePool.Reserve();
    }

    protected override void Release(TValue value)
    {
        valuePool.Return(value);
    }

    /// <summary>
    /// Returns every stored value to the pool. The entries themselves stay in place until Clear
    /// removes them right after this call.
    /// </summary>
    protected override void ReleaseAll()
    {
        for (var count = Entries.Count; count > 0; count--)
        {
            var entry = Entries[Entries.Count - count];
            Release(entry.Value);
        }
    }
}
