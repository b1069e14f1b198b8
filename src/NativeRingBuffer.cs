/*
 * A ring buffer whose read and write bookkeeping runs in the native library, while the samples sit
 * in a managed float array. The native side returns offsets and counts into that array, and these
 * are wrapped as ArraySlice. Managed code therefore reads and writes samples directly, then
 * reports counts back through the Commit calls.
 */
using System;
using System.Runtime.InteropServices;
using Drasaren.VectorToolsAPI;

public class NativeRingBuffer : NativeWrapper, IRWBuffer
{
    [DllImport("PrivarenDSP")]
    private static extern UIntPtr RingBufferInit(int capacity, float[] data);

    [DllImport("PrivarenDSP")]
    private static extern void RingBufferDestroy(UIntPtr handle);

    [DllImport("PrivarenDSP")]
    private static extern int RingBufferReadCapacity(UIntPtr handle);

    [DllImport("PrivarenDSP")]
    private static extern void RingBufferGetReadRegion(UIntPtr handle, int maxCount, ref int offset, ref int count);

    [DllImport("PrivarenDSP")]
    private static extern void RingBufferCommitRead(UIntPtr handle, int count);

    [DllImport("PrivarenDSP")]
    private static extern int RingBufferWriteCapacity(UIntPtr handle);

    [DllImport("PrivarenDSP")]
    private static extern void RingBufferGetWriteRegion(UIntPtr handle, int maxCount, ref int offset, ref int count);

    [DllImport("PrivarenDSP")]
    private static extern void RingBufferCommitWrite(UIntPtr handle, int count);

    ////////////////////////////////////////////////////////////////////

    private readonly float[] data;

    /// <summary>
    /// The array is pinned first so its address stays fixed while the native instance holds it.
    /// Chaining through the private constructor lets the pinned handle exist before the base call
    /// and be passed on to NativeWrapper.
    /// </summary>
    public NativeRingBuffer(int capacity) : this(capacity, GCHandle.Alloc(new float[capacity], GCHandleType.Pinned))
    {
    }

    private NativeRingBuffer(int capacity, GCHandle dataHandle) : 
        base(RingBufferInit(capacity, (float[])dataHandle.Target), dataHandle)
    {
        data = (float[]) dataHandle.Target;
    }

    protected override void NativeDispose()
    {
        RingBufferDestroy(NativeHandle);
    }

    public ArraySlice GetWriteRegion(int maxCount)
    {
        // The native call fills offset and count through ref; the returned slice views the pinned
        // array directly.
        int count = 0;
        int offset = 0;
        RingBufferGetWriteRegion(NativeHandle, maxCount, ref offset, ref count);
        return new ArraySlice(data, offset, count);
    }

    public void CommitWrite(int count)
    {
        RingBufferCommitWrite(NativeHandle, count);
    }

    public int WriteCapacity
    {
        get { return RingBufferWriteCapacity(NativeHandle); }
    }

    public ArraySlice GetReadRegion(int maxCount)
    {
        int count = 0;
        int offset = 0;
        RingBufferGetReadRegion(NativeHandle, maxCount, ref offset, ref count);
        return new ArraySlice(data, offset, count);
    }

    public void CommitRead(int count)
    {
        RingBufferCommitRead(NativeHandle, count);
    }
    
    public int ReadCapacity
    {
        get { return RingBufferReadCapacity(NativeHandle); }
    }
}
