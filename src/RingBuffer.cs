/*
 * A float ring buffer over one array. Writers and readers take contiguous regions, fill or use
 * them, then commit a count. Regions stop at the array's end, so a wrapped span takes two rounds.
 * readCapacity alone tells full from empty, because the pointers are equal in both states.
 */
using System;
using System.Threading;
using Drasaren.VectorToolsAPI;

public abstract class RingBufferBase
{
    protected int capacity;
    protected float[] data;

    protected RingBufferBase(int capacity)
    {
        this.capacity = capacity;
        data = new float[capacity];
    }

    protected void Advance(ref int pointer, int stride)
    {
        // Adding capacity keeps rewinds non-negative: with capacity 8, pointer 2 and stride -5
        // give 5.
        pointer = (pointer + stride + capacity) % capacity;
    }
}

public class RingBuffer : RingBufferBase, IReRWBuffer, IRWBuffer
{
    protected int readPointer;
    protected int writePointer;
    protected int readCapacity;

    public RingBuffer(int capacity) : base(capacity)
    {
    }

    public int Capacity
    {
        get { return capacity; }
    }

    public int ReadCapacity
    {
        get { return readCapacity; }
    }

    public int WriteCapacity
    {
        get { return capacity - readCapacity; }
    }

    public void Clear()
    {
        readPointer = 0;
        writePointer = 0;
        readCapacity = 0;
    }

    public ArraySlice GetWriteRegion(int maxCount)
    {
        int count = Math.Min(maxCount, capacity - writePointer);
        return new ArraySlice(data, writePointer, count);
    }

    public void CommitWrite(int count)
    {
        Advance(ref writePointer, count);
        // readCapacity is the one field both sides change, so it is updated with Interlocked.Add;
        // each pointer moves only through its own side's methods and Clear.
        Interlocked.Add(ref readCapacity, count);
    }

    public void RewindWrite(int count)
    {
        Advance(ref writePointer, -count);
        Interlocked.Add(ref readCapacity, -count);
    }

    public ArraySlice GetReadRegion(int maxCount)
    {
        int count = Math.Min(maxCount, capacity - readPointer);
        return new ArraySlice(data, readPointer, count);
    }

    public void CommitRead(int count)
    {
        Advance(ref readPointer, count);
        Interlocked.Add(ref readCapacity, -count);
    }

    public void RewindRead(int count)
    {
        Advance(ref readPointer, -count);
        Interlocked.Add(ref readCapacity, count);
    }
}
