/*
 * Wraps a native audio file object from the PrivarenDSP library. The base constructor receives the
 * handle from AudioFileInit. The constructor then reads back the sample rate and frame length,
 * derives Duration, and starts native playback. Read fills the left and right channel arrays and
 * re-syncs the cached frame from the native position, while SeekTo sets that frame directly. Clone
 * opens a fresh native object on the same file, using the stored construction arguments.
 * NativeDispose destroys the native object.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using Privaren.Utilities;

public class NativeAudioFile : NativeWrapper, ICloneable
{
    public readonly NativeFileRegion.Handle File;
    public readonly int SampleRate;
    public readonly TimeSpan Duration;

    private readonly RepositionArgs _repositionArgs;

    private readonly double _samplesToSeconds;

    private readonly int _framesLength;
    private int _playbackFrame = 0;

    public NativeAudioFile(
        NativeFileRegion.Handle file,
        int bufferSize,
        bool loadIntoMemory = false,
        int? sampleRate = null) :
        base(
            AudioFileInit(file,
                sampleRate ?? AudioEngine.SampleRate,
                bufferSize,
                loadIntoMemory))
    {
        File = file;
        SampleRate = AudioFileSampleRate(NativeHandle);
        // For example, at 48000 Hz a file of 96000 frames gives a Duration of 2 s.
        _samplesToSeconds = 1.0 / (double)SampleRate;
        _framesLength = AudioFileLength(NativeHandle);
        Duration = TimeExtensions.SecondsToTimeSpan((double)_framesLength * _samplesToSeconds);
        // The nullable sampleRate is stored unchanged, so Clone falls back to the engine rate
        // again when it is null.
        _repositionArgs = new RepositionArgs(bufferSize, loadIntoMemory, sampleRate);

        AudioFilePlay(NativeHandle);
    }

    /// <summary>
    /// This queries the native object on each access. PlaybackFrame, by contrast, returns the
    /// cached frame.
    /// </summary>
    public TimeSpan NativePosition =>
        TimeExtensions.SecondsToTimeSpan((double)AudioFilePosition(NativeHandle) * _samplesToSeconds);

    public int PlaybackFrame => _playbackFrame;

    /// <summary>
    /// This uses the cached frame, so it is only current after a Read or SeekTo.
    /// </summary>
    public bool IsAtEnd => _playbackFrame >= _framesLength;

    public object Clone()
    {
        // The clone does not copy the playback position. Its cached frame starts at 0.
        return new NativeAudioFile(File, _repositionArgs.BufferSize, _repositionArgs.LoadIntoMemory, _repositionArgs.SampleRate);
    }

    protected override void NativeDispose()
    {
        AudioFileDestroy(NativeHandle);
    }

    private struct RepositionArgs
    {
        public int BufferSize;
        public bool LoadIntoMemory;
        public int? SampleRate;
        public RepositionArgs(int bufferSize, bool loadIntoMemory, int? sampleRate)
        {
            BufferSize = bufferSize;
            LoadIntoMemory = loadIntoMemory;
            SampleRate = sampleRate;
        }
    }
    #region NativeAPI

    [DllImport("PrivarenDSP")]
    private static extern UIntPtr AudioFileInit(NativeFileRegion.Handle audioFile, Int32 sampleRate, Int32 bufferSize, Boolean loadIntoMemory);

    [DllImport("PrivarenDSP")]
    private static extern void AudioFileDestroy(UIntPtr af);

    [DllImport("PrivarenDSP")]
    private static extern Int32 AudioFileLength(UIntPtr af);

    [DllImport("PrivarenDSP")]
    private static extern Int32 AudioFileSampleRate(UIntPtr af);

    [DllImport("PrivarenDSP")]
    private static extern Int32 AudioFileRead(UIntPtr af, float[] left, UIntPtr leftOffset, UIntPtr leftCount, float[] right, UIntPtr rightOffset, UIntPtr rightCount);

    [DllImport("PrivarenDSP")]
    private static extern void AudioFileSeek(UIntPtr af, Int32 samples);

    [DllImport("PrivarenDSP")]
    private static extern Int32 AudioFilePosition(UIntPtr af);

    [DllImport("PrivarenDSP")]
    private static extern void AudioFilePlay(UIntPtr af);
    #endregion

    #region Public methods

    /// <summary>
    /// Reads from native file into the left and right buffers.
    /// Also advances the reading position.
    /// </summary>
    /// <returns>
    /// Returns the number of samples read to each buffer.
    /// If returned count is zero, then all arrays were left unmodified
    /// and the playback frame remains exactly the same as before calling this method.
    /// </returns>
    public int Read(float[] leftBuffer, int leftOffset, float[] rightBuffer, int rightOffset, int count)
    {
        UIntPtr handle = NativeHandle;
        int read = AudioFileRead(handle, leftBuffer, ToSizeT(leftOffset), ToSizeT(count), rightBuffer, ToSizeT(rightOffset), ToSizeT(count));
        // The cached frame is taken from the native position instead of adding the read count, so
        // it matches the native side.
        _playbackFrame = AudioFilePosition(handle);
        return read;
    }

    public void SeekTo(TimeSpan newPosition)
    {
        // The fractional part is truncated. For example, 1.5 s at 44100 Hz gives frame 66150, and
        // 0.00003 s gives frame 1.
        var frameOffset = (int)(newPosition.TotalSeconds * SampleRate);
        SeekTo(frameOffset);
    }

    public void SeekTo(int frameOffset)
    {
        // The cached frame is set to the requested offset rather than read back from the native
        // side after the seek.
        _playbackFrame = frameOffset;
        AudioFileSeek(NativeHandle, frameOffset);
    }
    #endregion
}
