/*
 * Owns a native clip collection created from an engine's handle. Add loads a clip into it from a
 * file path or an in-memory byte array, and disposal destroys the collection.
 */
using System;
using System.Runtime.InteropServices;

public class AudioClips : NativeWrapper
{
    public AudioClips(AudioEngine engine)
        : base(AudioClipsInit(engine.NativeHandle))
    {
    }

    protected override void NativeDispose()
    {
        AudioClipsDestroy(base.NativeHandle);
    }

    public NativeAudioClip Add(string path)
    {
        return new NativeAudioClip(base.NativeHandle, path);
    }

    public NativeAudioClip Add(byte[] data)
    {
        return new NativeAudioClip(base.NativeHandle, data);
    }

    [DllImport("PrivarenDSP")]
    private static extern UIntPtr AudioClipsInit(UIntPtr engineHandle);

    [DllImport("PrivarenDSP")]
    private static extern void AudioClipsDestroy(UIntPtr handle);

}
