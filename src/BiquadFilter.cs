/*
 * Wraps one native biquad filter: the constructor creates it through BiquadInit and hands the
 * handle to the NativeWrapper base, NativeDispose frees it with BiquadDestroy, and Enabled and
 * SetParams forward changes to that handle.
 */
using System;
using System.Runtime.InteropServices;

public class BiquadFilter : NativeWrapper
{
    [DllImport("PrivarenDSP")]
    private static extern UIntPtr BiquadInit(Type type, float param1, float param2, float param3);

    [DllImport("PrivarenDSP")]
    private static extern void BiquadDestroy(UIntPtr handle);


    [DllImport("PrivarenDSP")]
    private static extern void BiquadSetEnabled(UIntPtr handle, bool enabled);

    [DllImport("PrivarenDSP")]
    private static extern void BiquadSetParams(UIntPtr handle, float param1, float param2, float param3);

    /// <summary>
    /// The values cross interop as plain integers, so each explicit number must match what the
    /// native side expects.
    /// </summary>
    public enum Type
    {
        Lowpass = 0,
        Highpass = 1,
        Bandpass = 2,
        Notch = 3,
        Peak = 4,
        Lowshelf = 5,
        Highshelf = 6
    }

    public BiquadFilter(Type type, float param1 = 0.5f, float param2 = 0.7071f, float param3 = 0.0f) :
        base(BiquadInit(type, param1, param2, param3))
    {
    }

    protected override void NativeDispose()
    {
        BiquadDestroy(NativeHandle);
    }

    /// <summary>
    /// Starts true and changes only through the setter; the getter never asks the native side.
    /// </summary>
    private bool enabled = true;

    public bool Enabled
    {
        get { return enabled; }
        set
        {
            BiquadSetEnabled(NativeHandle, value);
            enabled = value;
        }
    }

    public void SetParams(float param1, float param2 = 0.7071f, float param3 = 0.0f )
    {
        BiquadSetParams(NativeHandle, param1, param2, param3);
    }

}
