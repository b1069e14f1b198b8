/*
 * Wraps a handle to a native player synth in the PrivarenDSP library. Instances come from
 * MakeSynth, which starts native loading asynchronously with an encoded data-set path and wraps
 * the handle it gets into a PlayerSynth through NativeObservable. Each new instance receives fixed
 * limiter settings before anyone else can use it. The setters forward to the native handle, and
 * NativeDispose destroys it.
 */
using System;
using System.Runtime.InteropServices;
using UniRx;
using UnityEngine;

public class PlayerSynth : NativeWrapper
{
    #region Native interface

    /// <summary>
    /// The layout is sequential so the fields match the native struct in declaration order:
    /// threshold, attack, release.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct LimiterSettings
    {
        public float thresholdDB;
        public float attackMs;
        public float releaseMs;
    }

    [DllImport("PrivarenDSP")]
    private static extern System.UIntPtr PlayerSynthInitAsync(
        System.UIntPtr audioEngineHandle,
        byte[] guitarPraDataSetPath,
        float pluckingAmplificationF,
        NativeObservable.Callbacks callbacks);

    [DllImport("PrivarenDSP")]
    private static extern void PlayerSynthDestroy(UIntPtr handle);
    [DllImport("PrivarenDSP")]
    private static extern void PlayerSynthApplyLimiterSettings(UIntPtr handle, LimiterSettings settings);
    [DllImport("PrivarenDSP")]
    private static extern void PlayerSynthSetEnabled(UIntPtr handle, bool enabled);
    [DllImport("PrivarenDSP")]
    private static extern void PlayerSynthSetSensitivity(UIntPtr handle, Single sensitivity);
    [DllImport("PrivarenDSP")]
    private static extern void PlayerSynthSetVolume(UIntPtr handle, Single volume);
    
    #endregion

    /// <summary>
    /// SetVolume scales by this factor. Example: a volume of 0.4 reaches the native side as 1.0.
    /// </summary>
    private const Single V5VolumeMultiplier = 2.5f;

    private PlayerSynth(UIntPtr handle) : base(handle)
    {
        // Runs in the constructor, so the limiter (−0.5 dB threshold, 1 ms attack, 5 ms release)
        // is set before MakeSynth hands the instance out.
        PlayerSynthApplyLimiterSettings(NativeHandle, new LimiterSettings
        {
            thresholdDB = -0.5f,
            attackMs = 1.0f,
            releaseMs = 5.0f,
        });
    }

    public static UniRx.IObservable<PlayerSynth> MakeSynth(AudioEngine audioEngineHandle, string guitarPraDataSetPath,
        float pluckingAmplificationF = 100f)
    {
        // The first lambda starts native loading with the callbacks it is given. The second wraps
        // the resulting handle. The path is encoded to bytes with NativeString.Encode.
        return NativeObservable.ForNativeWrapper((callbacks) =>
                PlayerSynthInitAsync(
                    audioEngineHandle.NativeHandle,
                    NativeString.Encode(guitarPraDataSetPath),
                    pluckingAmplificationF,
                    callbacks),
            handle => new PlayerSynth(handle));
    }

    /// <summary>
    /// The native handle is released here. Calling the setters after this still passes the same
    /// handle.
    /// </summary>
    protected override void NativeDispose()
    {
        PlayerSynthDestroy(NativeHandle);
    }

    public void SetEnabled(bool enabled)
    {
        PlayerSynthSetEnabled(NativeHandle, enabled);
    }

    public void SetSensitivity(Single sensitivity)
    {
        PlayerSynthSetSensitivity(NativeHandle, sensitivity);
    }

    public void SetVolume(Single volume)
    {
        PlayerSynthSetVolume(NativeHandle, V5VolumeMultiplier * volume);
    }
}
