using System;
using System.Collections.Generic;

/// <summary>
/// Object that can be used to instantiate and return any generic type spawned object
/// items conveniently. In normal use, first create factoryMethod function that can be
/// called from this object class e.g ObjectsPool<foo>objectPool = new ObjectsPool<foo>(instantiateFoo, 10);
/// where instantiateFoo is a method that takes no arguments and returns type foo.
/// Then you can simply call objectPool.Get() to get new foos or objectPool.Return(b) to return type foo.
/// </summary>
public class ObjectsPool<T> {
    private Func<T> factoryMethod;
    private Stack<T> pool = new Stack<T>();

    public ObjectsPool(Func<T> newFactoryMethod, int newStartSize, int newMaxSize) {
        // MaxSize 0 means unbounded. Otherwise it must be at least the start size.
        if (newMaxSize != 0 && newMaxSize < newStartSize) {
            throw new System.ArgumentException("Start size smaller than max size", "startSize");
        }

        factoryMethod = newFactoryMethod;
        StartSize = newStartSize;
        MaxSize = newMaxSize;

        ItemCount = 0;

        // Pre-fills StartSize items, all counted in ItemCount.
        while (ItemCount < StartSize) {
            pool.Push(factoryMethod());
            ++ItemCount;
        }
    }

    public int StartSize { get; private set; }
    public int MaxSize { get; set; }
    public int ItemCount { get; private set; }

    // return null if max size reached
    public T Get() {
        // ItemCount includes items handed out. A new item is created only below MaxSize; at the
        // limit Get returns default, which is null for reference types.
        if (pool.Count == 0) {
            if (MaxSize > 0 && ItemCount >= MaxSize) {
                return default(T);
            }

            ++ItemCount;

            return factoryMethod();
        }

        return pool.Pop();
    }

    public void Return(T item) {
        // Neither MaxSize nor duplicates are checked here. An item returned twice can be handed
        // out twice.
        pool.Push(item);
    }

    // return null if no items removed / left
    public T RemoveOne() {
        if (pool.Count == 0)
            return default(T);

        // Only pooled items can be removed. Lowering ItemCount lets Get create a new one again.
        --ItemCount;
        return pool.Pop();
    }
}
