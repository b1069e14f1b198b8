using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Drasaren.VectorToolsAPI;
using Debug = UnityEngine.Debug;

namespace Drasaren.WelEvaluator
{
	/// <summary>
	/// Component that precorrects user input signal to align it with playback audio
	/// very accurately.
	/// </summary>
	public class CrosstalkDataAligner : IDisposable
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		LatencyEstimator latencyEstimator;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		float latencyEstimateConfidence = 0;

		internal static bool ALIGN_WITH_OFFLINE_DATA;

		/// <summary>
		/// Ring buffer of playback audio.
		/// </summary>
		float[] playbackRingBuffer;

		/// <summary>
		/// Temporary buffer for holding the user input signal after processing.
		/// </summary>
		readonly float[] inputRingBuffer;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		int latestPlaybackUpdateWritePosition = 0;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		TimeSpan timeOfWriteLocation;

		float playbackSampleRate;
		int frameSize;
		ISpectrumProvider spectrumProvider;

		float averagedMicLevel = 0;
		int latencyRingBufferUnderrunCount, latencyRingBufferOverflowCount;

		/// <summary>
		/// Playback audio frames.
		/// In builds containing native bindings, these are set directly by the playback engine in an unsafe fashion.
		/// </summary>
		internal float[][] monoPlaybackFrames = new float[2][];
		float[][] playbackLastInputFramePlayback = new float[2][];

		float crosstalkAreaMicToPlaybackRatio = 0.8f;

		/// <summary>
		/// Whether to enable stereo processing of corsstalk. Default value is determined by a  hardcoded list of devices that forego the use of built-in speaker
		/// and thus have no need for the stereo-functionality.
		/// </summary>
		public static bool StereoCrosstalkCancellation { get; private set; }

		/// <summary>
		/// Crosstalk cancellation backend that does latency estimation.
		/// </summary>
		internal LatencyEstimator LatencyEstimator
		{
			get
			{
				return latencyEstimator;
			}

			private set
			{
				latencyEstimator = value;
			}
		}

		/// <summary>
		/// The signal relative magnitude of the crosstalk compared to the original microphone signal.
		/// </summary>
		internal float LatencyEstimateCrosstalkRelativeMagnitude
		{
			get
			{
				return latencyEstimateConfidence;
			}

			private set
			{
				latencyEstimateConfidence = value;
			}
		}

		internal int CurrentReadPosition
		{
			get
			{
				return latestPlaybackUpdateWritePosition;
			}

			private set
			{
				latestPlaybackUpdateWritePosition = value;
			}
		}

		internal TimeSpan PlaybackLatencyBufferingOffset
		{
			get
			{
				return timeOfWriteLocation;
			}

			private set
			{
				timeOfWriteLocation = value;
			}
		}
		/// <summary>
		/// The device check runs once per process; StereoCrosstalkCancellation cannot change
		/// afterwards.
		/// </summary>
		static CrosstalkDataAligner()
		{
			StereoCrosstalkCancellation = DeviceHasBuiltInStereoSpeakers();
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="CrosstalkDataAligner"/> class.
		/// Allocates temporary buffers.
		/// </summary>
		/// <param name="playbackSampleRate">Playback sample rate.</param>
		/// <param name="frameSize">Size of frame.</param>
		/// <param name="fftSizeLog2">Fast Fourier transform size log2.</param>
		public CrosstalkDataAligner(float playbackSampleRate, int frameSize, int fftSizeLog2)
		{
			this.playbackSampleRate = playbackSampleRate;
			this.frameSize = frameSize;

			this.inputRingBuffer = new float[1 << fftSizeLog2];
			this.InitializePlaybackBuffer();

			LatencyEstimator = new LatencyEstimator(this.playbackSampleRate);
		}

		/// <summary>
		/// Disposes this instance.
		/// Disposes the latency estimator.
		/// </summary>
		public void Dispose()
		{
			LatencyEstimator.Dispose();
		}

		/// <summary>
		/// Initializes the playback buffer length.
		/// Buffer length is a ringload of:
		/// * Frame length
		/// * Max estimated reasonable latency + some safety.
		/// Playback buffer length limits the amount of copied data necessary on each frame tick.
		/// </summary>
		public void InitializePlaybackBuffer(int? length = null)
		{
			// By default the ring holds one frame plus one second of audio. At 44100 Hz with
			// frameSize 1024 that is 45124 samples, which caps how far back the latency-corrected
			// read can reach.
			int calculatedLength = length.HasValue ? length.Value : this.frameSize + Mathf.RoundToInt(this.playbackSampleRate);
			this.playbackRingBuffer = new float[calculatedLength];
			// Both channel buffers get the same length as the mono ring buffer, so one read
			// position is valid for either source.
			for (int i = 0; i < this.monoPlaybackFrames.Length; i++)
			{
				this.monoPlaybackFrames[i] = new float[calculatedLength];
				this.playbackLastInputFramePlayback[i] = new float[this.frameSize];
			}
		}

		/// <summary>
		/// Resets the audio buffer read and write pointers.
		/// </summary>
		public void ResetAudioBufferReadAndWritePointers()
		{
			CurrentReadPosition = 0;
			this.LatencyEstimator.ResetAudioBuffers();
		}

		/// <summary>
		/// Initializations when restarting song.
		/// </summary>
		public void initializationsWhenRestartingSong()
		{
		}

		public struct PlaybackData
		{
			public readonly TimeSpan TimeStamp;
			public readonly float[][] AudioData;
			public readonly int NumSamples;
			public readonly ISpectrumProvider SpectrumProvider;

			public PlaybackData(TimeSpan timeStamp, float[][] audioData,
		                       int numSamples, ISpectrumProvider spectrumProvider)
			{
				this.TimeStamp = timeStamp;
				this.AudioData = audioData;
				this.NumSamples = numSamples;
				this.SpectrumProvider = spectrumProvider;
			}

			/// <summary>
			/// This overwrites AudioData[0] with the sum of the channels and returns a view of it,
			/// not a copy. Any later read of channel 0 sees the sum.
			/// </summary>
			public ArraySlice MonoSumDestructive()
			{
				var monoSum = AudioData[0].Slice(0, NumSamples);
				if (AudioData.Length > 1)
				{
					VectorAPI.ElementWiseAdd(AudioData[1].Slice(0, NumSamples), monoSum);
				}
				return monoSum;
			}
		}

		public interface ISpectrumProvider
		{
			/// <summary>
			/// Reads the spectrum frame corresponding provided timestamp.
			/// </summary>
			/// <returns><c>true</c>, if spectrum was read successfully, <c>false</c> otherwise.</returns>
			/// <param name="playbackTime">Playback time.</param>
			/// <param name="sampleRate">Sample rate.</param>
			/// <param name="outSpectrogramFrame">Output spectrogram frame.</param>
			bool ReadFrame(TimeSpan playbackTime, double sampleRate, ArraySlice outSpectrogramFrame);
		}
		
		/// <summary>
		/// Stores playback audio.
		/// </summary>
		/// <param name="playbackData">Playback data.</param>
		public void StorePlaybackData(PlaybackData playbackData)
		{
			spectrumProvider = playbackData.SpectrumProvider;

			int localWritePosition = this.latestPlaybackUpdateWritePosition;
			// All channels start at the same write position; the position returned for the last
			// channel becomes the new write position. AudioData may hold at most two channels,
			// since monoPlaybackFrames has only two entries.
			for (int i = 0; i < playbackData.AudioData.Length; i++)
			{
				localWritePosition = AccessArrayChunk(playbackData.AudioData[i], 0,
													  monoPlaybackFrames[i], this.latestPlaybackUpdateWritePosition,
													  playbackData.NumSamples, Array.Copy);
			}
			// This must come after the per-channel copies: the mono sum is added in place into
			// AudioData[0], so copying channel 0 afterwards would store the sum instead of the
			// left channel.
			var monoSum = playbackData.MonoSumDestructive();
			AccessArrayChunk(monoSum.Data, monoSum.Offset, 
			                 playbackRingBuffer, this.latestPlaybackUpdateWritePosition, 
			                 monoSum.Count, Array.Copy);

		 	// The write position advances only after both the per-channel frames and the mono ring
		 	// buffer were written from the same start, which keeps all three aligned sample for
		 	// sample.
		 	this.latestPlaybackUpdateWritePosition = localWritePosition;
			timeOfWriteLocation = playbackData.TimeStamp;

			this.LatencyEstimator.UpdateSpectrogramOfPlayback(monoSum);
		}
		/// <summary>
		/// Types setting copy or add transfer method from one array to another.
		/// </summary>
		/// <param name="source">Source.</param>
		/// <param name="sourceOffset">Source offset.</param>
		/// <param name="dest">Destination.</param>
		/// <param name="destinationOffset">Destination offset.</param>
		/// <param name="count">Count.</param>
		delegate void TransferMethod(float[] source, int sourceOffset,
		                             float[] dest, int destinationOffset,
		                             int count);

		/// <summary>
		/// Access data in chunks from a ring buffer.
		/// </summary>
		/// <returns>The end position of the ring buffer load written.</returns>
		/// <param name="bufferToAccess">Buffer to access.</param>
		/// <param name="offset">Offset.</param>
		/// <param name="referenceBuffer">Reference buffer.</param>
		/// <param name="referenceStart">Reference start.</param>
		/// <param name="count">Count.</param>
		/// <param name="tMethod">Transfer method.</param>
		int AccessArrayChunk(float[] bufferToAccess, int offset,
					         float[] referenceBuffer, int referenceStart, int count,
					         TransferMethod tMethod)
		{
			// When more samples arrive than the ring holds, only the newest Length samples are
			// kept: the source offset skips the oldest ones, so a single call never overwrites its
			// own output.
			if (count > referenceBuffer.Length)
			{
				offset += (count - referenceBuffer.Length);
				count = referenceBuffer.Length;
			}
			// This is the part that runs past the end of the ring and wraps to index 0. Example:
			// Length 10, start 7, count 5 gives 2; three samples go to 7..9, two go to 0..1, and
			// the method returns 2.
			int countToLoopJunction = Math.Max(0, count - (referenceBuffer.Length - referenceStart));
			tMethod(bufferToAccess, offset, referenceBuffer, referenceStart, count - countToLoopJunction);
			offset += count - countToLoopJunction;
			tMethod(bufferToAccess, offset, referenceBuffer, 0, countToLoopJunction);
			// The result is the first index after the written chunk, always in [0, Length).
			referenceStart = (referenceStart + count) % referenceBuffer.Length;
			return referenceStart;
		}

		public void UpdateAverageMicLevelAfterCrosstalk(float micPlaybackMagnitude, float postCancellationMicCandidateMagnitude)
		{
			// This is an exponential moving average weighted by the estimator's leak factor; with
			// 0.9, each new ratio counts 10 %. sqrtEpsilon keeps the ratio finite when the
			// playback magnitude is 0.
			averagedMicLevel *= (this.LatencyEstimator.estimateLeakFactor);
			averagedMicLevel += (1.0f - this.LatencyEstimator.estimateLeakFactor) * (postCancellationMicCandidateMagnitude / (micPlaybackMagnitude + MathConstants.sqrtEpsilon));
		}	
		
		/// <summary>
		/// Processes the user input signal to remove the corresponding playback data signal from
		/// the microphone signal.
		/// </summary>
		public bool ProcessMicFrame(float[] basisVector, Salience salience,
		                            ArraySlice spectrogrammedMicFrame, 
		                            TimeSpan timestamp,
		                            float crosstalkAreaMicToPlaybackGainRatio)
		{
			bool success = false;
			if (spectrumProvider != null)
			{
				// The playback spectrum is looked up at the mic time minus the round-trip latency
				// and a fixed extra offset. If no provider has been stored yet, nothing is read
				// and success stays false.
				var playbackTimeStamp = timestamp - (LatencyManager.RoundTripLatency + TimeExtensions.SecondsToTimeSpan(0.0348));
				success = spectrumProvider.ReadFrame(playbackTimeStamp, salience.SpectrumBinSize, inputRingBuffer.Slice(0, basisVector.Length));
			}
			// The estimator is updated before the shared estimate is read below, so this frame's
			// estimate can already affect the alignment.
			UpdateRoundtripLatencyEstimate(spectrogrammedMicFrame, timestamp, crosstalkAreaMicToPlaybackGainRatio);

			TimeSpan sharedLatencyEstimate = LatencyManager.RoundTripLatencyPreferringEstimate;
			//transform time estimated to playback estimate: remove latency + roundtrip buffering offset
			TimeSpan micTimeAlignedWithPlayback = timestamp - timeOfWriteLocation - sharedLatencyEstimate;
			//trim rounded down in buffer: the excess at one end of the buffer is negative, signifying the maximum distance that 
			//the end of the playback buffer may occur in time from the current position.

			//buffer trim in seconds adjust as timespan
			TimeSpan newestBufferTrim = TimeExtensions.SecondsToTimeSpan(-(float)(playbackRingBuffer.Length - frameSize - 1) / playbackSampleRate);
			if (micTimeAlignedWithPlayback < newestBufferTrim)
			{
				micTimeAlignedWithPlayback = newestBufferTrim;
				latencyRingBufferUnderrunCount++;
			}

			// A positive offset would point at samples that have not been written yet, so it is
			// clamped to the newest data and counted as an overflow.
			if (micTimeAlignedWithPlayback > TimeSpan.Zero) {
				micTimeAlignedWithPlayback = TimeSpan.Zero;
				latencyRingBufferOverflowCount++;
			}
			//client read location: We must always read one frame earlier if we're using stereo information (the mic is jumping around), to properly handle frame wrapping
			int playbackReadLocation = (CurrentReadPosition - frameSize + Mathf.RoundToInt(playbackSampleRate * (float)micTimeAlignedWithPlayback.TotalSeconds) + playbackRingBuffer.Length) % playbackRingBuffer.Length;

			EvaluationProfiler.BeginSample("WelEvaluator::processEvaluationFrame - play buf to playframe copy and spectrum calculation");
			// In stereo mode each channel is read from its own frame buffer; otherwise only the
			// mono-sum ring is used.
			for (int i = 0; i < (StereoCrosstalkCancellation ? 2 : 1); ++i)
			{
				var playbackData = StereoCrosstalkCancellation ? monoPlaybackFrames[i] : playbackRingBuffer;
				VectorAPI.CopyDataFromRingBuffer(playbackData, playbackReadLocation, playbackLastInputFramePlayback[i].Slice(0, this.frameSize));
			}
			salience.CalculateSpectrumForPlayFrame(
				playbackLastInputFramePlayback[0], StereoCrosstalkCancellation ? playbackLastInputFramePlayback[1] : ArraySlice.Empty, basisVector
			);
			EvaluationProfiler.EndSample();

			// The counters wrap at 1000 so they stay bounded; they only show recent activity, not
			// lifetime totals.
			if (latencyRingBufferUnderrunCount > 1000)
			{
				latencyRingBufferUnderrunCount = 0;
			}
			if (latencyRingBufferOverflowCount > 1000)
			{
				latencyRingBufferOverflowCount = 0;
			}

			// The basis is combined with the playback spectrum as a root of summed squares, e.g. 3
			// and 4 give 5. inputRingBuffer is squared in place, so its previous contents are
			// lost.
			if (success)
			{
				//accumulate exercise reference with quadratic mean
				var playbackSpectrum = inputRingBuffer.Slice(0, basisVector.Length);
				VectorAPI.ElementWiseSquare(basisVector, basisVector);
				VectorAPI.ElementWiseSquare(playbackSpectrum, playbackSpectrum);
				VectorAPI.ElementWiseAdd(playbackSpectrum, basisVector);
				VectorAPI.ElementWiseSqrt(basisVector, basisVector);
			}

			return true;
		}		

		/// <summary>
		/// Updates the round trip latency estimate.
		/// </summary>
		/// <param name="spectrogrammedMicFrame">Spectrogram frame of the microphone signal.</param>
		/// <param name="micTimeStamp">Microphone time stamp.</param>
		/// <param name="crosstalkAreaMicToPlaybackGainRatio">Mic to playback gain ratio of the crosstalk area.</param>
		void UpdateRoundtripLatencyEstimate(ArraySlice spectrogrammedMicFrame, TimeSpan micTimeStamp, float crosstalkAreaMicToPlaybackGainRatio)
		{
			this.LatencyEstimator.UpdateSpectrogramOfMic(spectrogrammedMicFrame);
			TimeSpan latencyEstimate;
			float estimateConfidence;
			LatencyEstimateRejectReason thisFrameEstimateRejectReason;
			this.LatencyEstimator.UpdateRoundTripLatencyEstimate(out latencyEstimate, out estimateConfidence, out thisFrameEstimateRejectReason, 
			                                                     micTimeStamp, timeOfWriteLocation, crosstalkAreaMicToPlaybackGainRatio);
			// In offline alignment the estimator's ground-truth latency replaces the live estimate
			// with full confidence and no reject reason.
			if (ALIGN_WITH_OFFLINE_DATA)
			{
				latencyEstimate = LatencyEstimator.groundTruthRoundTripLatency;
				estimateConfidence = 1.0f;
				thisFrameEstimateRejectReason = LatencyEstimateRejectReason.none;
			}

			this.LatencyEstimateCrosstalkRelativeMagnitude = estimateConfidence;
			// Background noise counts as passed only while the smoothed post-cancellation ratio
			// stays below crosstalkAreaMicToPlaybackRatio (0.8).
			bool passedBackgroundNoiseInput = averagedMicLevel < crosstalkAreaMicToPlaybackRatio;
			LatencyManager.NewEstimateAvailable(latencyEstimate, estimateConfidence, 0.30f*0.5f, passedBackgroundNoiseInput);
		}


		/// <summary>
		/// Determines whether this device has built in stereo speakers.
		/// </summary>
		/// <returns><c>true</c> if this device has built in stereo speakers; otherwise, <c>false</c>.</returns>
		public static bool DeviceHasBuiltInStereoSpeakers()
		{
			// The result is cached in m_stereoCrosstalkCancellationDevice after the first call;
			// setting that field beforehand overrides detection.
			if (m_stereoCrosstalkCancellationDevice.HasValue)
				return m_stereoCrosstalkCancellationDevice.Value;

			if (PlatformDefines.Standalone)
				m_stereoCrosstalkCancellationDevice = true;
			else if (PlatformDefines.IOS)
			{
				if (PlatformDefines.Tablet)
					m_stereoCrosstalkCancellationDevice = true;
				else
					m_stereoCrosstalkCancellationDevice = false;
			}
			else if (PlatformDefines.Android)
			{
				if (PlatformDefines.Tablet)
					m_stereoCrosstalkCancellationDevice = true;
				else
				{
					// Matching is a case-insensitive substring test, so any model name that
					// contains a listed entry counts as stereo.
					string model = SystemInfo.deviceModel.ToLower();
					foreach (var stereoModel in stereoCrosstalkCancellationModels)
					{
						if (model.IndexOf(stereoModel.ToLower()) > -1)
						{
							m_stereoCrosstalkCancellationDevice = true;
						}
					}
					if (!m_stereoCrosstalkCancellationDevice.HasValue)
						m_stereoCrosstalkCancellationDevice = false;
				}
			}
			else
				m_stereoCrosstalkCancellationDevice = false;

			return m_stereoCrosstalkCancellationDevice.Value;
		}
		
		#region Stereo
		static string[] stereoCrosstalkCancellationModels = {
			"HTC 10",
			"HTC Desire 826",
			"HTC Desire Eye",
			"HTC One E9",
			"HTC One M9",
			"Nexus 6",
			"Nexus 9",
			"Moto G",
			"Moto X",
			"Sony Xperia Z"
		};

		internal static bool? m_stereoCrosstalkCancellationDevice = null;
		#endregion
	}
}

public static class ExerciseEventExtensions
{
	public static IEnumerable<T> SelectClientDataOfType<T>(this IEnumerable<ExerciseEvent> exerciseEvents, object client) where T: class
	{
		return exerciseEvents.Select(_ => _.ClientData.Get<T>(client)).Where(_ => _ != null);
	}
}
