/*
 * Changes the speed and pitch of audio read from an input stereo buffer and writes the result into
 * an output stereo buffer. When the pitch-correction flag is set, left and right are handled as
 * separate channels; otherwise one mono reader feeds a single channel. Each channel is first
 * resampled by the pitch offset into a ring buffer. Per-band ChannelProcessors then time-warp that
 * ring buffer with phase vocoders, and each channel's bands write into that channel's mixdown
 * buffer, which is copied to the output. When speed and pitch are both near 1, input is copied
 * straight through, and the stretching state is reset once on the first such call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Drasaren.DSPUtilities
{
    public class PitchShifter
    {
        /// <summary>
        /// Speed and pitch within 0.005 of 1 count as unchanged. For example, 1.004 takes the
        /// direct-copy path, while 1.006 is stretched.
        /// </summary>
        private const double PLAYBACK_CONSIDERED_SAME_THRESHOLD = 0.005;

        private readonly float _outputSamplingRate;
        private readonly BandConfig[] _supportedSpectralBandConfigurations;

        private readonly StereoBuffer _inputBufferBeforeWrap;
        private readonly StereoBuffer.SyncedSingleChannelReaders _leftAndRightInputReader;
        private readonly MultiplicationRoundingErrorAccumulator _playbackSpeedErrorAccumulator;
        private readonly StereoBuffer _outputStereoBuffer;
        private readonly List<InputChannelStretchingSource> _stretchers;
        private readonly List<ChannelProcessor> _channelProcessors;
        /// <summary>
        /// Running count of input samples taken in but not yet emitted, measured in input samples.
        /// It is set to 0 whenever audio passes straight through.
        /// </summary>
        public double ResidualInputSamplesHeld { get; private set; }
        private bool _isUsingPitchCorrection;
        /// <summary>
        /// Lets the pass-through branch reset the processors only once, on the first call after
        /// stretching stops.
        /// </summary>
        private bool _didStretchPreviousFrame = false;

        public PitchShifter(float outputSamplingRate, float resampleBufferHeadroom, StereoBuffer inputBuffer,
            StereoBuffer outputBuffer, bool isUsingPitchCorrection = false)
        {
            _outputSamplingRate = outputSamplingRate;
            _inputBufferBeforeWrap = inputBuffer;
            _outputStereoBuffer = outputBuffer;
            _isUsingPitchCorrection = isUsingPitchCorrection;
            _supportedSpectralBandConfigurations = _spectralBandConfigurations;

            //-----
            double maxFrameSizeMs = 0;
            // Finds the longest band frame. With the configured bands this is 46 ms, and it sizes
            // the shared intermediary buffers.
            foreach (var spectralBandConfiguration in _supportedSpectralBandConfigurations)
                if (spectralBandConfiguration.FrameSizeMs > maxFrameSizeMs)
                    maxFrameSizeMs = spectralBandConfiguration.FrameSizeMs;

            // Converts that duration to a power-of-two sample count. At 48000 Hz, 46 ms gives 2048
            // samples.
            var maxFrameSize = CalculateFrameSizeForNeededSpectralDensity((int) outputSamplingRate, maxFrameSizeMs);
            // Twice the largest frame, scaled by headroom and rounded up. For example, 2048
            // samples with 0.5 headroom gives 6144.
            var intermediaryBufferSize = Mathf.CeilToInt(2f * (maxFrameSize * (1f + resampleBufferHeadroom)));
            //-----

            // <Setup input while eliding mixdown step if we are processing a mono source.>
            _stretchers = new List<InputChannelStretchingSource>();
            // Turns the source sample count times playback speed into the integer count of output
            // samples asked of the processors.
            _playbackSpeedErrorAccumulator = new MultiplicationRoundingErrorAccumulator();

            if (_isUsingPitchCorrection)
            {
                // Synced readers let the left and right reads be checked as one cycle.
                // StartNewReadCycle and AssertReadsAreInSync bracket the stretcher calls.
                _leftAndRightInputReader = _inputBufferBeforeWrap.GetChannelReaders();

                var leftInput = new InputChannelStretchingSource(_leftAndRightInputReader.Left, intermediaryBufferSize);
                var rightInput = new InputChannelStretchingSource(_leftAndRightInputReader.Right, intermediaryBufferSize);

                _stretchers.Add(leftInput);
                _stretchers.Add(rightInput);

                // Processors are listed as all left-channel bands, then all right-channel bands.
                // ResetPerTimeStretchFilters depends on this order when it maps an index back to
                // its band with modulo.
                _channelProcessors = _supportedSpectralBandConfigurations
                    .Select(processor => MakeProcessor(processor, intermediaryBufferSize, leftInput.ResamplingBuffer, leftInput.MixdownBuffer))
                    .ToList();

                _channelProcessors.AddRange(
                    _supportedSpectralBandConfigurations
                        .Select(processor => MakeProcessor(processor, intermediaryBufferSize, rightInput.ResamplingBuffer, rightInput.MixdownBuffer))
                        .ToList()
                );
            } else
            {
                // Without pitch correction only one stretcher and one set of band processors
                // exist, so output is written as mono.
                var monoInput = new InputChannelStretchingSource(_inputBufferBeforeWrap.GetMonoReader(), intermediaryBufferSize);
                _stretchers.Add(monoInput);

                _channelProcessors = _supportedSpectralBandConfigurations
                    .Select(processor => MakeProcessor(processor, intermediaryBufferSize, monoInput.ResamplingBuffer, monoInput.MixdownBuffer))
                    .ToList();
            }
            // </Setup input while eliding mixdown step if we are processing a mono source.>

            ResetPerTimeStretchFilters();
        }

        /// <summary>
        /// Frame size comes from the band's duration, and hop is the frame divided by
        /// HopDenominator. At 48000 Hz the lower band gets 2048/8 = 256 and the upper band 1024/4 =
        /// 256. Each processor gets its own reader on the shared resampling buffer. It also gets a
        /// writer into the channel's mixdown buffer.
        /// </summary>
        private ChannelProcessor MakeProcessor(BandConfig bandConfig, int frameSizeForMax,
            MultiReaderRingBuffer resamplingBuffer, AsyncMixdownBuffer mixdownBuffer)
        {
            var frameSize = CalculateFrameSizeForNeededSpectralDensity((int) _outputSamplingRate,
                bandConfig.FrameSizeMs);

            return new ChannelProcessor(_outputSamplingRate, frameSize, frameSize / bandConfig.HopDenominator,
                frameSizeForMax, bandConfig.PhaseReset, resamplingBuffer.CreateReader(), mixdownBuffer.GetWriter());
        }

        /// <summary>
        /// Clears every stage, from the shared input and output buffers through the stretchers and
        /// processors, plus the speed accumulator and the residual count.
        /// </summary>
        public void Reset()
        {
            _inputBufferBeforeWrap.Clear();
            _outputStereoBuffer.Clear();

            for (var i = 0; i < _stretchers.Count; i++)
                _stretchers[i].Reset();

            foreach (var processor in _channelProcessors)
                processor.Reset();

            // Processor resets return the warper bin range to 0..FrameSize/2, so each band's range
            // has to be applied again afterwards.
            ResetPerTimeStretchFilters();
            _playbackSpeedErrorAccumulator.Reset();
            ResidualInputSamplesHeld = 0;
        }

        private void ResetPerTimeStretchFilters()
        {
            // Every processor is set up from its band; with pitch correction the right channel's
            // processors repeat the left channel's band order.
            for (var i = 0; i < _channelProcessors.Count; i++)
            {
                // Index i maps to band i modulo the band count. With two bands in stereo,
                // processors 0 to 3 use bands 0, 1, 0, 1.
                var processor = _supportedSpectralBandConfigurations[i % _supportedSpectralBandConfigurations.Length];
                var currentProcessor = _channelProcessors[i];

                // A band with no end frequency runs up to Nyquist, which is 24000 Hz at 48000 Hz.
                double highRangeExclusive = processor.EndFrequency.HasValue
                    ? processor.EndFrequency.Value
                    : _outputSamplingRate / 2d;

                // Bin index is the frequency over the sample rate times the frame size, truncated.
                // At 48000 Hz, 350 Hz is bin 14 for a 2048 frame and bin 7 for a 1024 frame, and
                // 24000 Hz is bin 512 (FrameSize/2) for a 1024 frame.
                Func<double, int> frequencyToOutputBinIndex =
                    frequency => (int) (frequency / _outputSamplingRate * currentProcessor.FrameSize);

                currentProcessor.ConfigureBinRange(
                    frequencyToOutputBinIndex(processor.StartFrequency),
                    frequencyToOutputBinIndex(highRangeExclusive));
            }
        }

        public void pitchShiftAudio(double playbackSpeed, double playbackPitchOffset)
        {
            // A change in either value alone is enough to send the call through the stretching
            // path.
            bool atLeastSpeedUpdateNeeded = Math.Abs(playbackPitchOffset - 1) > PLAYBACK_CONSIDERED_SAME_THRESHOLD ||
                                            Math.Abs(playbackSpeed - 1) > PLAYBACK_CONSIDERED_SAME_THRESHOLD;

            if (atLeastSpeedUpdateNeeded)
            {
                _didStretchPreviousFrame = true;
                var normalizedPlaybackPitch = (float) playbackPitchOffset;
                int srcSamplesToProcess = 0;

                if (_isUsingPitchCorrection)
                    _leftAndRightInputReader.StartNewReadCycle();

                // Each stretcher resamples all available input by the pitch factor. The count from
                // the last stretcher is the one kept; in stereo the sync assertion checks that
                // both read the same amount.
                foreach (var stretcher in _stretchers)
                    srcSamplesToProcess = stretcher.StretchAudio(normalizedPlaybackPitch);

                if (_isUsingPitchCorrection)
                    _leftAndRightInputReader.AssertReadsAreInSync();

                // For example, 512 source samples at speed 1.25 ask 640 output samples of each
                // processor.
                int outputSamplesRequired = _playbackSpeedErrorAccumulator.Multiply(srcSamplesToProcess, playbackSpeed);
                // Combined target ratio for the warpers. For example, speed 1 with pitch offset
                // 1.5 gives 1.5.
                double ratio = playbackSpeed * playbackPitchOffset;

                foreach (var processor in _channelProcessors)
                {
                    // The owed count must be added before SetPlaybackSpeedRatio, because that
                    // method's running average reads it.
                    processor.AddSamplesForProcessing(outputSamplesRequired);
                    processor.SetPlaybackSpeedRatio(ratio);
                }

                int samplesWritten;
                // Output gets whatever the mixdown buffers hold, and the returned count feeds the
                // residual calculation.
                if (_isUsingPitchCorrection)
                    samplesWritten = _outputStereoBuffer.WriteStereo(_stretchers[0].MixdownBuffer,
                        _stretchers[1].MixdownBuffer);
                else
                    samplesWritten = _outputStereoBuffer.WriteMono(_stretchers[0].MixdownBuffer);

                // Track how many raw audio samples we are holding since those should be waited on for transition
                ResidualInputSamplesHeld += srcSamplesToProcess - samplesWritten / playbackSpeed;
            } else
            {
                if (_didStretchPreviousFrame)
                {
                    //  Reset the phase vocoders once time stretching is no longer being actively performed.
                    //  Otherwise this causes minor transient artifacts such as "Cincos" sounding like "Cinkos".
                    foreach (var processor in _channelProcessors)
                        processor.Reset();

                    // Reapplies band bin ranges that the processor resets just cleared.
                    ResetPerTimeStretchFilters();

                    foreach (var stretcher in _stretchers)
                        stretcher.Reset();

                    _didStretchPreviousFrame = false;
                }

                // Direct copy with no processing, so no input is held inside the pipeline.
                _inputBufferBeforeWrap.ReadTo(_outputStereoBuffer);
                ResidualInputSamplesHeld = 0;
            }
        }

        /// <summary>
        /// One input channel: the raw reader is resampled by OfflineResampler into
        /// ResamplingBuffer. MixdownBuffer receives the outputs of all of this channel's band
        /// processors.
        /// </summary>
        private class InputChannelStretchingSource
        {
            public readonly AsyncMixdownBuffer MixdownBuffer;
            public readonly MultiReaderRingBuffer ResamplingBuffer;
            private readonly IReadableBuffer _inputBufferRaw;
            private readonly OfflineResampler _bufferStretcher;

            public InputChannelStretchingSource(IReadableBuffer bufferRaw, int intermediaryBufferSize)
            {
                _inputBufferRaw = bufferRaw;
                ResamplingBuffer = new MultiReaderRingBuffer(intermediaryBufferSize);
                _bufferStretcher = new OfflineResampler(ResamplingBuffer);
                MixdownBuffer = new AsyncMixdownBuffer(intermediaryBufferSize);
            }

            public void Reset()
            {
                MixdownBuffer.Clear();
                ResamplingBuffer.Clear();
                _bufferStretcher.Reset();
            }

            public int StretchAudio(float playbackSpeedToNormalizedPitch)
            {
                // Reads with no limit, so all currently readable input is consumed. The caller
                // treats the result as the number of source samples taken.
                return ((IProcessor<float>) _bufferStretcher).Process(playbackSpeedToNormalizedPitch, _inputBufferRaw, int.MaxValue);
            }
        }


        /// <summary>
        /// One frequency band of one channel. It reads overlapping frames from the resampling
        /// buffer, time-warps them, and writes them into the channel's mixdown buffer while
        /// tracking how many output samples are still owed.
        /// </summary>
        private class ChannelProcessor
        {
            public readonly int FrameSize;
            public readonly int HopSize;
            private readonly IReReadableBuffer _audioInput;
            private readonly SpectralTimeWarper _spectralTimeWarper;
            private readonly IProcessor _channelSpectralProcessor;
            /// <summary>
            /// Output samples still owed. It grows with AddSamplesForProcessing and shrinks by each
            /// count written to the mixdown buffer.
            /// </summary>
            private int _remainingSamplesToProcess;

            public ChannelProcessor(double outputSampleRate, int frameSize, int hopSize, int frameSizeForMax,
                bool phaseReset, IReReadableBuffer audioInput, IProcessor channelSpectralProcessor)
            {
                FrameSize = frameSize;
                HopSize = hopSize;
                _audioInput = audioInput;
                _channelSpectralProcessor = channelSpectralProcessor;
                _spectralTimeWarper = new SpectralTimeWarper(outputSampleRate, frameSize, hopSize, frameSizeForMax, phaseReset);
            }

            public void AddSamplesForProcessing(int countToAdd)
            {
                _remainingSamplesToProcess += countToAdd;
            }

            public void Reset()
            {
                _spectralTimeWarper.Reset();
                _remainingSamplesToProcess = 0;
            }

            public void ConfigureBinRange(int startBinIndex, int rangeEndExclusiveBinIndex)
            {
                // Does not consider EndBinIndex as a range, but instead as an exclusive ending.
                _spectralTimeWarper.SetBinsForProcessing(startBinIndex, rangeEndExclusiveBinIndex);
            }

            public void SetPlaybackSpeedRatio(double normalizedSpeedRatio)
            {
                var numFrames = _audioInput.ReadCapacity;

                // With less than one frame buffered nothing runs and the ratio is not applied. The
                // owed count carries over to the next call.
                if (numFrames < FrameSize)
                    return;

                // Running average 
                const double ravgAlpha = 0.2;
                // Owed samples divided by the whole-frame part of the buffer. For example, 640
                // owed with 2500 buffered and FrameSize 1024 gives 640/2048 = 0.3125. Blending
                // this with a target of 1.5 gives 0.2·0.3125 + 0.8·1.5 = 1.2625. That value is
                // used for every frame in this call.
                var lowerBoundTargetRatio = _remainingSamplesToProcess / (double) (numFrames - numFrames % FrameSize);
                var mixedSpeedRatio = ravgAlpha * lowerBoundTargetRatio + (1d - ravgAlpha) * normalizedSpeedRatio;

                // Each pass reads a full frame, then rewinds by FrameSize − HopSize, so frames
                // overlap and the read position advances by one hop per pass.
                while (_audioInput.ReadCapacity >= FrameSize)
                {
                    // Adds speed × hop of output credit before each frame. The warper decides from
                    // that credit how many vocoder steps the frame produces.
                    _spectralTimeWarper.SetSpeed(mixedSpeedRatio);
                    ((IProcessor) _spectralTimeWarper).Process((IReadableBuffer) _audioInput, FrameSize);
                    _audioInput.RewindRead(FrameSize - HopSize);

                    // Drains whatever the vocoder produced into the mixdown writer and subtracts
                    // it from the owed count.
                    int processedCount = _channelSpectralProcessor.Process(_spectralTimeWarper.Output, int.MaxValue);
                    _remainingSamplesToProcess -= processedCount;
                }
            }
        }

        /// <summary>
        /// Spectral band configurations
        /// </summary>
        private static readonly BandConfig[] _spectralBandConfigurations = {
            new BandConfig(46, 8, 0.0, 350.0, false), // Lower spectrum
            new BandConfig(23, 4, 350.0, null, true), // Higher spectrum
        };

        /// <summary>
        /// Describes one spectral band: frame duration in ms, hop as a fraction of the frame, and a
        /// start-inclusive, end-exclusive frequency range where a null end means Nyquist. It also
        /// carries a phase-reset flag for the vocoder.
        /// </summary>
        private class BandConfig
        {
            public readonly double FrameSizeMs;
            public readonly int HopDenominator;
            public readonly double StartFrequency;
            public readonly Nullable<double> EndFrequency;
            public readonly bool PhaseReset;

            public BandConfig(double frameSizeMs, int hopDenominator, double startFrequency, double? endFrequency,
                bool phaseReset)
            {
                FrameSizeMs = frameSizeMs;
                HopDenominator = hopDenominator;
                StartFrequency = startFrequency;
                EndFrequency = endFrequency;
                PhaseReset = phaseReset;
            }
        }

        /// <summary>
        /// Doubles a power of two until the next doubling is no closer in duration to frameSizeMs,
        /// then returns the current value, which is at least 2. At 48000 Hz, 46 ms stops at 2048
        /// (3.3 ms off) rather than 4096 (39.3 ms off), and 23 ms gives 1024.
        /// </summary>
        private static int CalculateFrameSizeForNeededSpectralDensity(int samplingRate, double frameSizeMs)
        {
            int powerOfTwoFrameSize = 1;
            int testingFrameSize = 2;

            // Very naive implementation
            Func<int, double> calculateSatisfactionLevel = testFrameSize =>
                Math.Abs(frameSizeMs - testFrameSize / (double) samplingRate * 1000);

            // Just iterate them here in a very naive way
            do {
                powerOfTwoFrameSize *= 2;
                testingFrameSize *= 2;
            } while (calculateSatisfactionLevel(testingFrameSize) <
                     calculateSatisfactionLevel(powerOfTwoFrameSize));

            return powerOfTwoFrameSize;
        }
    }
}

/// <summary>
/// Wraps a phase vocoder as a fixed-frame processor. Output credit accumulates via SetSpeed, and
/// each input frame runs the vocoder once per full hop of credit. A frame can therefore be skipped
/// or repeated, and the bin range limits which bins the vocoder processes.
/// </summary>
internal class SpectralTimeWarper : FixedFrameSizeProcessor
{
    private readonly PhaseVocoder _vocoder;
    private int _startBin;
    private int _endBin;
    /// <summary>
    /// Output samples owed to the vocoder, in samples. Each vocoder call spends one hop.
    /// </summary>
    private double _accumulatedOutput;
    /// <summary>
    /// Passed to the vocoder as a frame offset. It is 1 after one frame was skipped, 0 for the next
    /// frame in sequence, and −1 when the same frame is processed again. For example, speed 2 with
    /// hop 256 gives credit 512: the first call passes 0 and the repeat passes −1.
    /// </summary>
    private int _skippedFrames;

    public SpectralTimeWarper(double sampleRate, int frameSize, int hopSize, int historyFrames, bool phaseReset)
        : base(frameSize, frameSize)
    {
        _vocoder = new PhaseVocoder(sampleRate, frameSize, hopSize, historyFrames, phaseReset);
        // Starts with the full bin range 0..FrameSize/2 and zero credit.
        Reset();
    }

    public IReadableBuffer Output
    {
        get { return _vocoder.Output; }
    }

    public void Reset()
    {
        _startBin = 0;
        _endBin = FrameSize / 2;
        _accumulatedOutput = 0;
        _skippedFrames = 0;
        _vocoder.Reset();
    }

    public void AccumulateOutput(double frames)
    {
        _accumulatedOutput += frames;
    }

    /// <summary>
    /// Stores no speed, only adds credit. For example, 1.25 × 256 adds 320 samples.
    /// </summary>
    public void SetSpeed(double speedRatio)
    {
        AccumulateOutput(speedRatio * _vocoder.HopSize);
    }


    public void SetBinsForProcessing(int startBin, int endBin)
    {
        _startBin = startBin;
        _endBin = endBin;
    }

    protected override void ProcessFrame(ArraySlice input)
    {
        while (true)
        {
            double numerator = _accumulatedOutput;
            double denominator = _vocoder.HopSize;
            double divisionResult = numerator / denominator;

            // A result of at least 1 means a full hop is owed. For example, credit 128 of a 256
            // hop skips the frame, and the next frame's extra 128 makes one call.
            if (divisionResult >= 1d)
            {
                _vocoder.Process(input, _skippedFrames, _startBin, _endBin);
                _accumulatedOutput -= _vocoder.HopSize;
                _skippedFrames = -1;
            } else
            {
                _skippedFrames += 1;
                break;
            }
        }
    }
}
