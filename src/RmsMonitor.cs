/*
 * Wraps a native level meter on channel 0 of the engine. Level and Peak query the native instance
 * on every read, and NativeDispose frees it.
 */
using System;
using System.Runtime.InteropServices;

public class RmsMonitor : NativeWrapper
{
    [DllImport("PrivarenDSP")] private static extern UIntPtr RmsMonitorInit(UIntPtr engine, int channel, double attackTime, double releaseTime);
    [DllImport("PrivarenDSP")] private static extern void RmsMonitorDestroy(UIntPtr instance);
    [DllImport("PrivarenDSP")] private static extern float RmsMonitorLevel(UIntPtr instance);
    [DllImport("PrivarenDSP")] private static extern float RmsMonitorPeak(UIntPtr instance);

    /// <summary>
    /// Attack and release times go to the native side unchanged, and the engine's native handle
    /// binds the meter to that engine.
    /// </summary>
    public RmsMonitor(AudioEngine engine, double attackTime, double releaseTime) : base(RmsMonitorInit(engine.NativeHandle, 0, attackTime, releaseTime)) {
    }
    protected override void NativeDispose()
    {
        RmsMonitorDestroy(NativeHandle);
    }

    public float Level {
        get {
            return RmsMonitorLevel(NativeHandle);
        }
    }

    public float Peak {
        get {
            return RmsMonitorPeak(NativeHandle);
        }
    }
}
