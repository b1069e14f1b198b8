/*
 * Measures round-trip audio latency on Android by playing an exponential sine sweep through the
 * audio engine, recording it back, and finding the peak of the resulting impulse response.
 * MeasureLatency runs repeated attempts on the thread pool, each through
 * MeasureLatencyExceptionFree, and accepts a value once two attempts agree; the observable
 * delivers it on the main thread. Results are saved in PlayerPrefs under a key built from the OS,
 * the selected input and output devices, and their buffer sizes and sample rates. ShouldMeasure
 * asks for a new measurement whenever that combination has no stored value. CheckDeviceState
 * allows a measurement only with the built-in mic and speaker and a mid-range volume.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Drasaren;
using Drasaren.VectorToolsAPI;
using UniRx;
using UnityEngine;
using Zenject;
using Exception = System.Exception;

public static class LatencyMeasurement
{
	public enum DeviceState
	{
		NotInitialized,
		PeripheralPluggedIn,
		VolumeTooLow,
		VolumeTooHigh,
		ReadyToMeasure
	}
	
	public class Result
	{
		public Result(TimeSpan latency, string encodedImpulseResponse, float impulseResponseScaler)
		{
			Latency = latency;
			EncodedImpulseResponse = encodedImpulseResponse;
			ImpulseResponseScaler = impulseResponseScaler;
		}
		
		public TimeSpan Latency { get; private set; }
		public string EncodedImpulseResponse { get; private set; }
		public float ImpulseResponseScaler { get; private set; }
	}

	/// <summary>
	/// Returns null when nothing is stored for the current settings key; the stored float is in
	/// milliseconds.
	/// </summary>
	public static TimeSpan? GetLatencyForSettings(AudioEngine audioEngine)
	{
		string key = GetKeyForSettings(audioEngine);
		if (PlayerPrefs.HasKey(key))
			return PlayerPrefs.GetFloat(key).MillisecondsToTimeSpan();
		
		return null;
	}
	
	/// <summary>
	/// Only Latency is persisted; the impulse response and scaler are not stored.
	/// LatencyManager.AudioSettingsChanged is called after the write.
	/// </summary>
	public static void StoreResultsForSettings(AudioEngine audioEngine, Result result)
	{
		string key = GetKeyForSettings(audioEngine);
		PlayerPrefs.SetFloat(key, (float)result.Latency.TotalMilliseconds);
		LatencyManager.AudioSettingsChanged();
	}
	
	public static bool CanMeasure()
	{
		// latency measurement only implemented for android. if other platforms go here, we also need to add functionality to detect input source (specifically: if mic or line-in)
		return PlatformDefines.Android;
	}
	
	public static bool ShouldMeasure()
	{
		return !Suppress && CanMeasure() && !GetLatencyForSettings(AudioEngine.Instance).HasValue;
	}
	
	/// <summary>
	/// Can only be set from outside; while true, ShouldMeasure returns false whatever is stored.
	/// </summary>
	public static bool Suppress { private get; set; }
	
	/// <summary>
	/// Returns NotInitialized when the singleton is not an AndroidAudioManager. The checks run in
	/// order, so a plugged-in peripheral is reported even when the volume is also out of range. Any
	/// input other than the built-in mic, or any output other than the built-in speaker, counts as
	/// a peripheral. Volume must be within 0.30 to 0.70 inclusive: 0.25 gives VolumeTooLow and 0.70
	/// passes.
	/// </summary>
	public static DeviceState CheckDeviceState()
	{
		var audioManager = SingletonBehaviour<PlatformAudioManager>.Instance as AndroidAudioManager;
		
		if (audioManager == null)
			return DeviceState.NotInitialized;

		if (audioManager.Inputs.Any(input => input != PlatformAudioManager.InputPortType.BuiltInMic) || audioManager.Outputs.Any(output => output != PlatformAudioManager.OutputPortType.BuiltInSpeaker))
			return DeviceState.PeripheralPluggedIn;

		if (audioManager.OutputVolume < 0.30)
			return DeviceState.VolumeTooLow;
		
		if (audioManager.OutputVolume > 0.70)
			return DeviceState.VolumeTooHigh;
		
		return DeviceState.ReadyToMeasure;
	}
	
	static Result MeasureLatencyExceptionFree(AudioEngine audioEngine, int delaySeconds)
	{
		// A 2^15 = 32768-sample sweep from 20 Hz to 20 kHz.
		var sineSweep = new SineSweep(AudioEngine.SampleRate, 15, 20, 20000);
		
		// The recording is the sweep length plus delaySeconds worth of samples, and the peak
		// search covers only those delay samples, so a latency longer than delaySeconds cannot be
		// found.
		int delay = delaySeconds * AudioEngine.SampleRate;
		float originalVolume = audioEngine.MasterVolume;
		// Volume is forced to full for the measurement and restored on both the timeout path and
		// the success path.
		audioEngine.MasterVolume = 1;

		using (var sineSweepPlayback = new SineSweepPlayback(audioEngine, sineSweep.signal, sineSweep.signal.Length + delay))
		{
			var timeout = TimeSpan.FromSeconds(2 * delaySeconds);
			var stopwatch = Stopwatch.StartNew();

			// Polls every 200 ms until the playback object has filled recordedSignal, and gives up
			// after twice delaySeconds, for example 4 s for a 2 s delay.
			while (sineSweepPlayback.recordedSignal == null)
			{
				if (stopwatch.Elapsed > timeout)
				{
					audioEngine.MasterVolume = originalVolume;
					throw new TimeoutException();
				}

				Thread.Sleep(200);
			}

			audioEngine.MasterVolume = originalVolume;
			float[] recordedSignal = sineSweepPlayback.recordedSignal;

			var impulseResponse = sineSweep.GetImpulseResponseFromRecordedSignal(recordedSignal.Slice(0, delay + 1));
			int impulseResponseStart = sineSweep.SignalLength;
			// The peak search starts at SignalLength, so delayIndex counts samples from that
			// position.
			int delayIndex = VectorAPI.FindMaxValueIndex(impulseResponse.Slice(impulseResponseStart, delay));
				
			// Converts samples to milliseconds: at a 48000 Hz rate, delayIndex 4800 gives 100 ms.
			// delayIndex * 1000 is computed as an int before the cast.
			double delayMilliseconds = (double)(delayIndex * 1000) / AudioEngine.SampleRate;
			TimeSpan delayTimeSpan = delayMilliseconds.MillisecondsToTimeSpan();
			
			UnityEngine.Debug.LogFormat("Got latency of {0} ms", delayMilliseconds);

			float scalingFactor;
			// Encodes the same window used for the peak search; the scalingFactor produced by the
			// encoder is returned in the Result.
			string encodedImpulseResponse = sineSweep.Base64EncodeImpulseResponse(impulseResponse, delay, out scalingFactor);
			
			return new Result(delayTimeSpan, encodedImpulseResponse, scalingFactor);
		}
	}
	
	/// <summary>
	/// Tries delays of 1, 2 and 3 seconds in turn, with up to four attempts each; numSuccesses
	/// counts every attempt, including failed ones. Other exceptions and non-positive latencies
	/// only use up an attempt, but a TimeoutException reaches the subscriber at once. From the
	/// second accepted result on, a result is returned when at least one other result lies within
	/// its margin, because its own entry counts as one of the two. If no delay produces agreement,
	/// a plain Exception ends the stream.
	/// </summary>
	public static IObservable<Result> MeasureLatency(AudioEngine audioEngine)
	{
		return Observable.Start(delegate
		{
			int[] delaySecondsOptions = { 1, 2, 3 };
			foreach (int delaySeconds in delaySecondsOptions)
			{
				int numSuccesses = 0;
				var results = new System.Collections.Generic.List<Result>();
				
				while (numSuccesses++ < 4)
				{
					Result result;
					try
					{
						result = MeasureLatencyExceptionFree(audioEngine, delaySeconds);
					}
					catch (TimeoutException)
					{
						// Do not continue with a longer delay. Timeout likely means timer function is messed up
						throw;
					}
					catch (Exception)
					{
						continue;
					}
					
					if (result.Latency.TotalMilliseconds <= 0)
						continue;
					
					results.Add(result);
					
					if (results.Count < 2)
						continue;
					
					// Check that at least two of the results are approximately equal
					foreach (var currentResult in results)
					{
						double currentValue = currentResult.Latency.TotalMilliseconds;
						// at least 10 ms to avoid rounding errors
						double margin = Math.Max(currentValue * 0.05, 10);
				
						if (results.Count( (LatencyMeasurementResult) => Math.Abs(LatencyMeasurementResult.Latency.TotalMilliseconds - currentValue) < margin) >= 2)
							return currentResult;
					}
				}
			}
			throw new Exception();

		}, Scheduler.ThreadPool).ObserveOnMainThread();
	}
	
	
	/// <summary>
	/// Returns String.Empty when no devices are selected. Otherwise the key contains the OS, device
	/// names, buffer sizes and sample rates, so a change to any of them makes GetLatencyForSettings
	/// return null until a new value is stored.
	/// </summary>
	private static string GetKeyForSettings(AudioEngine audioEngine)
	{
		if (!audioEngine.SelectedDevices.HasValue)
			return String.Empty;
		
		var audioDevices = audioEngine.SelectedDevices.Value;
		var outputRunState = audioEngine.OutputState.Value;
		var inputRunState = audioEngine.InputState.Value;
		string key = String.Format("LatencyMeasurement_{0}_{1}.{2}@{3}_{4}.{5}@{6}", SystemInfo.operatingSystem, audioDevices.InputDevice, inputRunState.BufferSize, inputRunState.SampleRate, audioDevices.OutputDevice, outputRunState.BufferSize, outputRunState.SampleRate);
		return key;
	}

}
