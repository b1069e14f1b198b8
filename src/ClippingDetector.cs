/*
 * Wraps a native clipping detector on channel 0 of the engine; IsClipping queries the native
 * instance on every read, and NativeDispose frees it.
 */
using System;
using System.Runtime.InteropServices;

public class ClippingDetector : NativeWrapper
{
    [DllImport("PrivarenDSP")] private static extern UIntPtr ClippingDetectorInit(UIntPtr engine, int channel, float thresholdLinear, double tauDecay, double durationOn, double durationOff, double durationSilence);
    [DllImport("PrivarenDSP")] private static extern void ClippingDetectorDestroy(UIntPtr instance);
    [DllImport("PrivarenDSP")] private static extern bool ClippingDetectorIsClipping(UIntPtr instance);

    /// <summary>
    /// The TimeSpans are converted to seconds as doubles, so 250 ms becomes 0.25; the threshold and
    /// tauDecay pass through unchanged.
    /// </summary>
    public ClippingDetector(AudioEngine engine, float thresholdLinear, double tauDecay, TimeSpan durationOn, TimeSpan durationOff, TimeSpan durationSilence) : base(ClippingDetectorInit(engine.NativeHandle, 0, thresholdLinear, tauDecay, durationOn.TotalSeconds, durationOff.TotalSeconds, durationSilence.TotalSeconds)) {
    }
    protected override void NativeDispose()
    {
        ClippingDetectorDestroy(NativeHandle);
    }

    public bool IsClipping {
        get {
            return ClippingDetectorIsClipping(NativeHandle);
        }
    }
}
