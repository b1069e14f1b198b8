/*
 * Keeps a stack of reusable instances, filled at construction. Reserve pops one under a lock and
 * first adds a batch of new instances if the stack is empty; Return pushes one back under the same
 * lock.
 */
using System;
using System.Collections.Generic;


public class ObjectPool<T> where T : class, new()
{
    readonly Int32          granularity;
    readonly Stack<T>       objects;



    public ObjectPool(Int32 initialCount, Boolean initialBufferIsGranular = true)
    {
        if (initialBufferIsGranular)
        {
            // A zero count would make refills add nothing, so 8 is used instead; initialCount 20
            // gives refills of 20.
            granularity = (initialCount == 0)? 8 : initialCount;
        }
        else
        {
            granularity = 8;
        }

        objects = new Stack<T>(initialCount);
        AddObjects(initialCount);
    }



    public T Reserve()
    {
        lock (objects)
        {
            if (objects.Count == 0)
            {
                AddObjects(granularity);
            }

            return objects.Pop();
        }
    }

    public void Return(T obj)
    {
        lock (objects)
        {
            objects.Push(obj);
        }
    }
    
    /// <summary>
    /// Takes no lock itself; Reserve calls it while already holding the stack lock.
    /// </summary>
    void AddObjects(Int32 count)
    {
        for (Int32 i = 0; i < count; i++)
        {
            objects.Push(new T());
        }
    }
}
