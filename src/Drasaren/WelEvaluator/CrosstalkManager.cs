/*
 * Keeps a ring buffer of recently played audio (a mono sum plus per-channel copies), feeds it to a
 * latency estimator, and for each microphone frame extracts the stretch of played audio that
 * should be arriving at the mic now and has its spectrum computed. StorePlaybackData must run as
 * audio is played, so that PlayBufferWritePointer and LastPlaybackTimeStamp describe the newest
 * stored sample; ProcessMicFrame then reads backwards from that pointer by the round-trip latency.
 * When a spectrum provider supplies a frame, it is merged into the computed spectrum as the root
 * of the summed squares. A one-time platform and device-model check decides whether the two
 * channels are handled separately.
 */
using System;
using System.Linq;
using UnityEngine;
using Drasaren.VectorToolsAPI;

namespace Drasaren.WelEvaluator
{
    public class CrosstalkManager
    {
        /// <summary>
        /// One block of played audio: per-channel sample arrays with NumSamples valid samples each,
        /// the block's timestamp and an optional spectrum source.
        /// </summary>
        public struct PlaybackData
        {
            public readonly TimeSpan TimeStamp;
            public readonly float[][] AudioData;
            public readonly int NumSamples;
            public readonly ISpectrumProvider SpectrumProvider;

            public PlaybackData(TimeSpan timeStamp, float[][] audioData, int numSamples, ISpectrumProvider spectrumProvider)
            {
                TimeStamp = timeStamp;
                AudioData = audioData;
                NumSamples = numSamples;
                SpectrumProvider = spectrumProvider;
            }

            /// <summary>
            /// Makes the contents of the first channel equal to the sum of the first two channels.
            /// If the current instance is read subsequently, only the first channel is relevant.
            /// </summary>
            /// <returns>The first channel.</returns>
            public ArraySlice MonoSumDestructive()
            {
                // With a single channel nothing is added and channel 0 is returned as is; the
                // struct holds the array reference, so the caller's array is what gets
                // overwritten.
                if (AudioData.Length > 1)
                    VectorAPI.ElementWiseAdd(AudioData[1], 0, 
                        AudioData[0], 0, NumSamples);
                return new ArraySlice(AudioData[0], 0, NumSamples);
            }
        }


        /// <summary>
        /// Source of spectrum data.
        /// </summary>
        public interface ISpectrumProvider
        {
            /// <summary>
            /// The return value tells ProcessMicFrame whether the buffer now holds a playback
            /// spectrum to merge.
            /// </summary>
            bool ReadFrame(TimeSpan t0, double frequencyResolution, ArraySlice bufferToFillWithResult);
        }

        public static bool StereoCrosstalkCancellation { get; private set; }

        /// <summary>
        /// When set, UpdateLatencyEstimate discards the estimator's result and reports
        /// LatencyEstimator.groundTruthRoundTripLatency with quality 1.
        /// </summary>
        internal static bool UseGroundTruthLatency;

        static CrosstalkManager()
        {
            // Evaluated once, before the type is first used; nothing else assigns this property.
            StereoCrosstalkCancellation = DeviceHasBuiltInStereoSpeakers();
        }

        internal LatencyEstimator Estimator { get; private set; }
        /// <summary>
        /// sampleRate and frameSize must be set before InitializePlaybackBuffer, which sizes every
        /// buffer from them.
        /// </summary>
        public CrosstalkManager(float sampleRate, int frameSize, int spectrumBufferSize)
        {
            this.sampleRate = sampleRate;
            this.frameSize = frameSize;
            playbackSpectrum = new float[spectrumBufferSize];
            InitializePlaybackBuffer();
            Estimator = new LatencyEstimator(this.sampleRate);
        }
        float[][] channelPlayBuffers = new float[2][];
        float[][] channelPlayFrames = new float[2][];
        float crosstalkReliabilityThreshold = 0.8f;
        float sampleRate;

        /// <summary>
        /// (Re)initialize playback buffer.
        /// </summary>
        public void InitializePlaybackBuffer(int? playBufferSize = null)
        {
            // Default is one frame plus one second of samples, e.g. 44100 Hz with frameSize 1024
            // gives 45124; this length bounds how far back ProcessMicFrame can reach.
            var size = playBufferSize ?? frameSize + Mathf.RoundToInt(sampleRate);
            PlayBuffer = new float[size];
            for (int i = 0; i < channelPlayBuffers.Length; i++)
            {
                channelPlayBuffers[i] = new float[size];
                channelPlayFrames[i] = new float[frameSize];
            }
        }

        /// <summary>
        /// Re-initializes the mic and playback buffer write pointers.
        /// </summary>
        public void ResetAudioBufferReadAndWritePointers()
        {
            PlayBufferWritePointer = 0;
            Estimator.ResetAudioBuffers();
        }

        public void initializationsWhenRestartingSong()
        {
        }

        public void StorePlaybackData(PlaybackData data)
        {
            spectrumProvider = data.SpectrumProvider;
            LastPlaybackTimeStamp = data.TimeStamp;
            // Starts at the current pointer so that it is unchanged if no channel is written.
            int writePointer = PlayBufferWritePointer;
            // Every channel and the mono sum start writing at the same PlayBufferWritePointer, and
            // all rings have the same length, so they stay sample-aligned.
            for (int i = 0; i < Math.Min(data.AudioData.Length, channelPlayBuffers.Length); i++)
            {
                writePointer = WriteToRingBuffer(
                    data.AudioData[i], 0,
                    channelPlayBuffers[i], PlayBufferWritePointer, data.NumSamples, Array.Copy);
            }
            // Must follow the per-channel copies, because it overwrites channel 0 with the sum.
            var monoSum = data.MonoSumDestructive();
            WriteToRingBuffer(
                monoSum.Data, monoSum.Offset,
                PlayBuffer, PlayBufferWritePointer, monoSum.Count, Array.Copy);
            // The shared pointer advances only once, after every ring has been written.
            PlayBufferWritePointer = writePointer;

            Estimator.UpdateSpectrogramOfPlayback(monoSum);
        }
        
        // Returns play buffer write pointer
        int WriteToRingBuffer(float[] source, int sourceIdx, float[] destination, int writePointer, int count, CopyOperation copyOp)
        {
            // A block longer than the ring keeps only its last destination.Length samples by
            // skipping the leading excess.
            if (count > destination.Length)
            {
                sourceIdx += (count - destination.Length);
                count = destination.Length;
            }
            // Samples that do not fit before the end wrap to index 0; e.g. length 10, pointer 8,
            // count 5 gives wrapped 3: two samples go to 8..9, three to 0..2, and the returned
            // pointer is 3.
            int wrapped = Math.Max(0, count - (destination.Length - writePointer));
            copyOp(source, sourceIdx, destination, writePointer, count - wrapped);
            sourceIdx += (count - wrapped);
            copyOp(source, sourceIdx, destination, 0, wrapped);
            writePointer = (writePointer + count) % destination.Length;
            return writePointer;
        }


        public void UpdateAverageMicLevelAfterCrosstalk(Salience salience)
        {
            // Exponential moving average of the ratio of mic RMS after crosstalk removal to total
            // mic RMS; sqrtEpsilon keeps the division defined when the mic is silent.
            averageMicLevelAfterCrosstalk *= Estimator.estimateLeakFactor;
            averageMicLevelAfterCrosstalk += (1-Estimator.estimateLeakFactor) *
                (salience.rmsMicMinusCrosstalk / (salience.rmsMicTotal + MathConstants.sqrtEpsilon));
        }

        public bool ProcessMicFrame(
            float[] spectrum, Salience salience,
            ArraySlice micFrame, TimeSpan time, float inputLevel)
        {
            bool hasPlaybackSpectrum = false;
            if (spectrumProvider != null)
            {
                // Playback spectrum is read at the mic time shifted back by the round-trip latency
                // plus a fixed offset.
                var readTime = time -
                    (LatencyManager.RoundTripLatency + TimeExtensions.SecondsToTimeSpan(0.0348));
                hasPlaybackSpectrum = spectrumProvider.ReadFrame(readTime, salience.SpectrumBinSize, playbackSpectrum);
            }
            // Runs before fftStartTime is derived, so a new estimate from this frame can already
            // affect the alignment.
            UpdateLatencyEstimate(micFrame, time, inputLevel);

            // Offset of the needed audio from the newest stored sample, normally negative; e.g.
            // time 10.0 s, last playback 9.9 s, latency 0.2 s gives -0.1 s.
            var fftStartTime = time - LastPlaybackTimeStamp -
                LatencyManager.RoundTripLatencyPreferringEstimate;
            // Earliest start that still leaves a whole frame in the buffer; with the default size
            // this is just under one second back.
            var minFftStartTime = TimeExtensions.SecondsToTimeSpan(-(float)((PlayBuffer.Length - frameSize) - 1) / sampleRate);
            if (fftStartTime < minFftStartTime)
            {
                fftStartTime = minFftStartTime;
                beyondMaxDelayCount++;
            }
            // A positive offset means that audio has not been stored yet, so the newest frame is
            // used instead.
            if (fftStartTime > TimeSpan.Zero)
            {
                fftStartTime = TimeSpan.Zero;
                tooEarlyCount++;
            }
            // Start of the newest full frame plus the offset in samples; adding PlayBuffer.Length
            // keeps the value non-negative before the modulo, e.g. pointer 100, frame 1024, offset
            // -4410, length 45124 gives 39790.
            int playFrameStart = (PlayBufferWritePointer - frameSize +
                Mathf.RoundToInt(sampleRate * (float)fftStartTime.TotalSeconds)
                + PlayBuffer.Length) % PlayBuffer.Length;

            EvaluationProfiler.BeginSample("WelEvaluator::processEvaluationFrame - play buf to playframe copy and spectrum calculation");
            // In stereo mode both channel rings are copied; otherwise only the mono sum goes into
            // channelPlayFrames[0].
            for (var channel = 0; channel < (StereoCrosstalkCancellation ? 2 : 1); channel++)
            {
                var srcBuf = StereoCrosstalkCancellation ? channelPlayBuffers[channel] : PlayBuffer;
                VectorAPI.CopyDataFromRingBuffer(
                    srcBuf, playFrameStart, channelPlayFrames[channel], 0, frameSize);
            }
            salience.CalculateSpectrumForPlayFrame(
                channelPlayFrames[0], StereoCrosstalkCancellation ? channelPlayFrames[1] : ArraySlice.Empty , spectrum);
            EvaluationProfiler.EndSample();

            // These counters are only incremented above and wrap back to 0 after passing 1000.
            if (beyondMaxDelayCount > 1000) { beyondMaxDelayCount = 0; }
            if (tooEarlyCount > 1000) { tooEarlyCount = 0; }

            // Per bin over SpectrumBufferSize bins: spectrum = sqrt(spectrum² + playback²);
            // playbackSpectrum is left squared.
            if (hasPlaybackSpectrum)
            {
                VectorAPI.ElementWiseSquare(spectrum, spectrum, salience.SpectrumBufferSize);
                VectorAPI.ElementWiseSquare(playbackSpectrum, playbackSpectrum, salience.SpectrumBufferSize);
                VectorAPI.ElementWiseAdd(playbackSpectrum, 0, spectrum, 0, salience.SpectrumBufferSize);
                VectorAPI.ElementWiseSqrt(spectrum, spectrum, salience.SpectrumBufferSize);
            }

            return true;
        }

        void UpdateLatencyEstimate(ArraySlice micFrame, TimeSpan time, float inputLevel)
        {
            Estimator.UpdateSpectrogramOfMic(micFrame);

            TimeSpan roundTripLatency;
            float estimateQuality;
            LatencyEstimateRejectReason rejectReason;
            Estimator.UpdateRoundTripLatencyEstimate(out roundTripLatency, out estimateQuality, out rejectReason, time, LastPlaybackTimeStamp, inputLevel);

            if (UseGroundTruthLatency)
            {
                roundTripLatency = LatencyEstimator.groundTruthRoundTripLatency;
                estimateQuality = 1;
                rejectReason = LatencyEstimateRejectReason.none;
            }

            LatestEstimateQuality = estimateQuality;

            // Cancellation counts as reliable while the smoothed residual ratio stays below 0.8.
            bool crosstalkCancellationReliable = averageMicLevelAfterCrosstalk < crosstalkReliabilityThreshold;

            LatencyManager.NewEstimateAvailable(roundTripLatency,
                estimateQuality, 0.15f, crosstalkCancellationReliable);
        }

        static string[] stereoSpeakerModels = new[] { "HTC 10", "HTC Desire 826", "HTC Desire Eye", "HTC One E9", "HTC One M9",
            "Nexus 6", "Nexus 9", "Moto G", "Moto X", "Sony Xperia Z" };

        internal static bool? hasBuiltInStereoSpeakers;
        
        public static bool DeviceHasBuiltInStereoSpeakers()
        {
            // The first call decides and caches the answer; later calls return the cached value.
            if (hasBuiltInStereoSpeakers.HasValue) return hasBuiltInStereoSpeakers.Value;
            if (PlatformDefines.Standalone)
                hasBuiltInStereoSpeakers = true;
            else if (PlatformDefines.IOS)
            {
                if (PlatformDefines.Tablet)
                    hasBuiltInStereoSpeakers = true;
                else
                    hasBuiltInStereoSpeakers = false;
            }
            else if (PlatformDefines.Android)
            {
                if (PlatformDefines.Tablet)
                    hasBuiltInStereoSpeakers = true;
                else
                {
                    // Case-insensitive substring match, so any model string containing a listed
                    // name counts as stereo.
                    var model = SystemInfo.deviceModel.ToLower();
                    for (int i = 0; i < stereoSpeakerModels.Length; i++)
                    {
                        if (model.IndexOf(stereoSpeakerModels[i].ToLower()) > -1)
                            hasBuiltInStereoSpeakers = true;
                    }
                    // No listed name matched.
                    if (!hasBuiltInStereoSpeakers.HasValue) hasBuiltInStereoSpeakers = false;
                }
            }
            else //( other devices )
                hasBuiltInStereoSpeakers = false;
            return hasBuiltInStereoSpeakers.Value;
        }
        
        int tooEarlyCount; // number of times that got play data too early (causality)
        int beyondMaxDelayCount; // number of times that got play data beyond max delay

        /// <summary>
        /// Quality reported by the latest UpdateLatencyEstimate call.
        /// </summary>
        internal float LatestEstimateQuality { get; private set; }

        // play buffer: this buffer contains the audio recently submitted to the OS, and is used
        // to calculate both the spectrum of the playing audio and to calculate the crosstalk signal
        // to be removed from the microphone.
        internal float[] PlayBuffer { get; private set; }

        /// <summary>
        /// Next index to write, shared by PlayBuffer and both channel rings.
        /// </summary>
        internal int PlayBufferWritePointer { get; private set; }
        /// <summary>
        /// Timestamp of the latest stored block; ProcessMicFrame measures the read offset from it.
        /// </summary>
        internal TimeSpan LastPlaybackTimeStamp { get; private set; }

        int frameSize;

        /// <summary>
        /// Matches the Array.Copy overload, which is what StorePlaybackData passes for both copy
        /// halves.
        /// </summary>
        delegate void CopyOperation(
            float[] source, int sourceIndex,
            float[] destination, int destinationIndex, int length);

        /// <summary>
        /// Null until a PlaybackData block brings one; while null, ProcessMicFrame merges no
        /// playback spectrum.
        /// </summary>
        ISpectrumProvider spectrumProvider;

        // playback spectra
        readonly float[] playbackSpectrum;
        /// <summary>
        /// Starts at 0, so cancellation counts as reliable until
        /// UpdateAverageMicLevelAfterCrosstalk raises it.
        /// </summary>
        float averageMicLevelAfterCrosstalk;
    }
}
