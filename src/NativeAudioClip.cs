/*
 * Wraps one native clip inside a clip collection, loaded from a file path or from a byte array.
 * The array constructor pins the data with a GCHandle and passes that handle to the base together
 * with the native handle. Length is read once at construction, while Position and IsPlaying query
 * the native side on every access. Play does nothing unless the engine's output is running.
 * PlayDelayed calls Play later through a coroutine.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using UnityEngine;

public class NativeAudioClip : NativeWrapper
{
    public TimeSpan Length { get; private set; }
    public TimeSpan Position => TimeExtensions.SecondsToTimeSpan(AudioClipPosition(base.NativeHandle));
    public bool IsPlaying => AudioClipIsPlaying(base.NativeHandle);

    public NativeAudioClip(UIntPtr clipsHandle, string path)
        : base(AudioClipsAdd(clipsHandle, NativeString.Encode(path)))
    {
        Length = TimeExtensions.SecondsToTimeSpan(AudioClipLength(base.NativeHandle));
    }

    public NativeAudioClip(UIntPtr clipsHandle, byte[] data)
        : this(clipsHandle, GCHandle.Alloc(data, GCHandleType.Pinned), (UIntPtr)data.Length)
    {
    }

    private NativeAudioClip(UIntPtr clipsHandle, GCHandle dataHandle, UIntPtr length)
        : base(AudioClipsAddFromArray(clipsHandle, (byte[])dataHandle.Target, length), dataHandle)
    {
        Length = TimeExtensions.SecondsToTimeSpan(AudioClipLength(base.NativeHandle));
    }

    protected override void NativeDispose()
    {
        AudioClipDestroy(base.NativeHandle);
    }

    public void Play(float volume = 1f, bool loop = false, bool fromStart = false)
    {
        // Calls made while output is stopped are dropped, not queued.
        if (AudioEngine.Instance.OutputState.Value.Running)
        {
            AudioClipPlay(base.NativeHandle, fromStart, volume, loop);
        }
    }

    public void PlayDelayed(TimeSpan delay, float volume = 1f, bool loop = false, bool fromStart = false)
    {
        // If no coroutine runner instance exists, the delayed play is silently dropped.
        if (SingletonBehaviour<CoroutineRunner>.Instance == null)
        {
            return;
        }
        SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(PlayAfterDelay(delay, volume, loop, fromStart));
    }

    public void Pause()
    {
        AudioClipPause(base.NativeHandle);
    }

    public void Stop()
    {
        AudioClipStop(base.NativeHandle);
    }

    [DllImport("PrivarenDSP")]
    static extern UIntPtr AudioClipsAdd(UIntPtr handle, byte[] path);
    [DllImport("PrivarenDSP")]
    static extern UIntPtr AudioClipsAddFromArray(UIntPtr handle, byte[] data, UIntPtr length);
    [DllImport("PrivarenDSP")]
    static extern void AudioClipDestroy(UIntPtr clipHandle);
    [DllImport("PrivarenDSP")]
    static extern void AudioClipPlay(UIntPtr handle, bool fromStart, float volume, bool loop);
    [DllImport("PrivarenDSP")]
    static extern void AudioClipPause(UIntPtr handle);
    [DllImport("PrivarenDSP")]
    static extern void AudioClipStop(UIntPtr handle);
    [DllImport("PrivarenDSP")]
    static extern float AudioClipLength(UIntPtr handle);
    [DllImport("PrivarenDSP")]
    static extern float AudioClipPosition(UIntPtr handle);
    [DllImport("PrivarenDSP")]
    static extern bool AudioClipIsPlaying(UIntPtr handle);

    private IEnumerator PlayAfterDelay(TimeSpan delay, float volume = 1f, bool loop = false, bool fromStart = false)
    {
        // WaitForSeconds counts scaled game time, so the delay follows Unity's time scale.
        yield return new WaitForSeconds((float)delay.TotalSeconds);
        // Plays only if the native handle is still non-zero after the wait.
        if (base.NativeHandle != UIntPtr.Zero)
        {
            Play(volume, loop, fromStart);
        }
    }
}
