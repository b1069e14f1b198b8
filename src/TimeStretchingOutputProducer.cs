#region Usings

using System;
using Drasaren;
using Drasaren.DSPUtilities;
using UnityEngine;
using Privaren.Utilities;

#endregion

/// <summary>
/// Output producer which pitch shifts and time stretches audio.
/// From the thread's point of view, the class is not thread safe: ALL methods should be called only from the Time Stretching thread.
/// </summary>
public class TimeStretchingOutputProducer : IDisposable
{
    /// <summary>
    /// The output queue can hold up to 32768 frames, and refilling aims to keep 24576 of them
    /// buffered, which leaves room for one stretched batch on top.
    /// </summary>
    private const int OutputBufferCapacityInFrames = 32768;
    private const int TargetBufferedFrames = 24576;

    private readonly AudioReader _audioReader;
    private readonly StereoBuffer _tempOutputBuffer;
    private readonly AudioEngine.BufferProducer _producer;
    private readonly StereoBuffer _destStereoBuffer;

    private readonly float[] _tempBufferLeft;
    private readonly float[] _tempBufferRight;

    private readonly ReadableArrayWrapper _tempLeftWrapper; // Wrappers are used to read float[] using StereoBuffer's WriteStereo
    private readonly ReadableArrayWrapper _tempRightWrapper;

    private readonly double _invSampleRate;
    private readonly int _sampleRate;

    private readonly PitchShifter _ntsPitchShifter;

    private double _latestEffectiveStretchFactor;

    public delegate int AudioReader(float[] leftChannelBuffer, float[] rightChannelBuffer, int count);

    public TimeStretchingOutputProducer(AudioReader audioReader, bool disableResampling = false)
    {
        _audioReader = audioReader;
        _sampleRate = AudioEngine.SampleRate;
        _invSampleRate = 1.0 / _sampleRate;

        _tempOutputBuffer = new StereoBuffer(OutputBufferCapacityInFrames);
        _producer = AudioEngine.Instance.AddProducer(OutputBufferCapacityInFrames);
        _destStereoBuffer = _producer.Buffer;

        _tempLeftWrapper = new ReadableArrayWrapper(null, 0, int.MaxValue); // Wrap our buffers in readers for WriteStereo
        _tempRightWrapper = new ReadableArrayWrapper(null, 0, int.MaxValue);

        // The input block holds half a second of source audio, for example 24000 frames at 48 kHz,
        // so one call never reads more than that.
        int tempArraySize = Mathf.CeilToInt(1.5f * AudioEngine.SampleRate / 3.0f); // Input buffer for time stretcher.

        _tempBufferLeft = new float[tempArraySize];
        _tempBufferRight = new float[tempArraySize];
        _ntsPitchShifter = new PitchShifter(
            _sampleRate,
            4f,
            _tempOutputBuffer,
            _destStereoBuffer,
            disableResampling);
        // Starting at a factor of 1.0 lets the first latency estimate divide by a nonzero factor.
        Reset(initialEffectiveStretchFactor: 1.0);
    }

    public void Dispose()
    {
        _producer.Dispose();
    }

    public TimeSpan Latency { get; private set; }

    public void SetFilter(BiquadFilter filter)
    {
        _producer.SetFilter(filter);
    }

    public void Reset(double initialEffectiveStretchFactor)
    {
        _ntsPitchShifter.Reset();
        _tempOutputBuffer.Clear();

        // Pre-fill destination buffer with zeroes to prevent choppy sound when time runs backwards
        _destStereoBuffer.Clear();
        // Reset always leaves exactly TargetBufferedFrames of silence queued, so the reported
        // latency right after a reset is that amount of audio.
        _destStereoBuffer.WriteZeros(TargetBufferedFrames);
        _latestEffectiveStretchFactor = initialEffectiveStretchFactor;
        UpdateLatency(TargetBufferedFrames);
    }

    public void Process(
        double theoreticalStretchFactor,
        double pitchScaling,
        bool doWriteZeros)
    {
        int writtenSamplesBeforeProcessing = _destStereoBuffer.ReadCapacity;
        // An empty output queue means the consumer has drained everything, so the pipeline is
        // rebuilt with fresh silence before refilling.
        if (writtenSamplesBeforeProcessing == 0)
        {
            // Time stretching thread is probably stuck for some reason
            Debug.LogWarning("Time stretcher output buffer underrun, resetting...");
            Reset(theoreticalStretchFactor);
            writtenSamplesBeforeProcessing = _destStereoBuffer.ReadCapacity;
        }

        int samplesNeededToLastMixing = Math.Max(0, TargetBufferedFrames - writtenSamplesBeforeProcessing);
        // Output frames are converted back to input frames. For example, 4096 missing frames at a
        // factor of 2.0 need 2048 source frames.
        int samplesToTargetBufferSize = Mathf.CeilToInt(samplesNeededToLastMixing / (float)theoreticalStretchFactor);
        int maxSamplesToRead = _tempBufferLeft.Length;
        int wantedSamplesCount = Math.Min(maxSamplesToRead, samplesToTargetBufferSize);

        // This happens when the queue is already at or above the target, so the step is skipped
        // and the latency and factor are left unchanged.
        if (wantedSamplesCount == 0)
        {
            return; // Don't try to feed zero samples to pitch shifter.
        }

        int readSamplesCount;
        // While paused, silence of the wanted length is fed instead of source audio, so the
        // stretcher keeps producing output without advancing the tracks.
        if (doWriteZeros)
        {
            Array.Clear(_tempBufferLeft, 0, wantedSamplesCount);
            Array.Clear(_tempBufferRight, 0, wantedSamplesCount);
            readSamplesCount = wantedSamplesCount;
        }
        else
        {
            readSamplesCount = _audioReader(_tempBufferLeft, _tempBufferRight, wantedSamplesCount);
            if (readSamplesCount != wantedSamplesCount)
            {
                Debug.LogWarning("Time stretcher source underrun");
            }
        }

        _tempLeftWrapper.SetData(_tempBufferLeft, 0, readSamplesCount);
        _tempRightWrapper.SetData(_tempBufferRight, 0, readSamplesCount);

        // The wrappers are limited to readSamplesCount, so a short read from the source only
        // forwards the frames it actually produced.
        int originalSamplesWritten = _tempOutputBuffer.WriteStereo(_tempLeftWrapper, _tempRightWrapper);
        if (originalSamplesWritten < readSamplesCount)
        {
            Debug.LogError("Time stretcher original audio overflow");
        }

        // This call consumes _tempOutputBuffer and appends the stretched frames to
        // _destStereoBuffer, so ReadCapacity below includes the new output.
        _ntsPitchShifter.pitchShiftAudio(theoreticalStretchFactor, pitchScaling);

        int samplesWritten = _destStereoBuffer.ReadCapacity;
        UpdateEffectiveStretchFactor(
            writtenSamplesBeforeProcessing,
            samplesWritten,
            theoreticalStretchFactor);
        UpdateLatency(samplesWritten);
    }

    /// <summary>
    /// Calculates the effective stretch factor that shows how long (in samples) was needed to do
    /// a stretching step, as compared to the original number of samples.
    /// </summary>
    /// <param name="writtenSamplesBeforeProcessing">
    /// The number of samples Velocity mixing code has pending to read.
    /// </param>
    /// <param name="writtenSamples">
    /// The number of samples (new ones) that were added to the pending mixing output queue.
    /// </param>
    /// <param name="theoreticalStretchFactor">
    /// The befitting stretch factor in case the current step succeeded at the ideal ratio.
    /// </param>
    private void UpdateEffectiveStretchFactor(
        int writtenSamplesBeforeProcessing,
        int writtenSamples,
        double theoreticalStretchFactor)
    {
        // Nothing processed: reuse the stretch factor from previous step.
        if (writtenSamples == 0)
        {
            return;
        }

        // The weight is the share of the queue that was already pending. For example, 12000 before
        // and 24000 after gives 0.5 old factor and 0.5 theoretical factor.
        double stretchingSpeedBefore = (double)writtenSamplesBeforeProcessing / writtenSamples;
        double stretchingSpeedNow = 1.0 - stretchingSpeedBefore;

        _latestEffectiveStretchFactor =
            stretchingSpeedBefore * _latestEffectiveStretchFactor +
            stretchingSpeedNow * theoreticalStretchFactor;
    }

    /// <summary>
    /// Updates the stretching latency, based on non-stretched input pipeline input consumption,
    /// and stretched output pipeline output pending buffers.
    /// </summary>
    /// <param name="writtenSamples">
    /// The number of samples (new ones) that were added to the pending mixing output queue.
    /// </param>
    private void UpdateLatency(int writtenSamples)
    {
        // Queued output frames are divided by the stretch factor to turn them back into source
        // frames, then added to the input the shifter still holds.
        double samplesHeldInStretcher = _ntsPitchShifter.ResidualInputSamplesHeld + writtenSamples / _latestEffectiveStretchFactor;
        Latency = (samplesHeldInStretcher * _invSampleRate).SecondsToTimeSpan();
    }
}
