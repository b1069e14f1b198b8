/*
 * Keeps the app's round-trip, input and output latency figures. Init caches base latencies from
 * the audio engine's buffer latencies, sizes the sample buffers and subscribes to engine, port and
 * buffer changes. Each of those changes goes through CriticalParameterChanged, which resets
 * estimation and recomputes the cached values. Init must run before NewEstimateAvailable, because
 * it allocates the scratch array that QuickMedian writes into. NewEstimateAvailable takes measured
 * estimates with their correlation and keeps one sample per update interval in a circular buffer
 * while playback is audible, using the median once there are three samples. The getters pick the
 * adapting estimate, then the platform value, then the value measured for the current settings,
 * then the base value.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Zenject;
using System.Linq;
using UniRx;
using static PrivarenNative;

/// <summary>
/// LatencyManager is responsible for
/// 1) calculating all Latency related memebers.
///
/// Threading:
///     Must only be accessed from Unity thread.
/// 
/// Relies on:
///     PlatformAudioManager.Instance
///     AudioEngine.Instance
/// 
/// Provides:
///     InputLatency
///     RoundTripLatency
///     OutputLatency
/// </summary>
public static class LatencyManager
{
	#region Outlier-proof (median) moving average round-trip latency estimation

	/// <summary>
	/// True when Privaren's audio output audibly plays in microphone.
	/// </summary>
	public static bool PlaybackAudibleInMic { get; private set; }

	public static event Action<Dictionary<string, object>> NewLatencyMetricsAvailable;

	public static void SetPendingReportingToServer( bool value )
	{
		s_pendingReportingToServer = value;
	}

	/// <summary>
	/// roundTripLatencyToUpdate: true when this value may be used to update the moving average. Is false when otherwise.
	/// </summary>
	public static void NewEstimateAvailable(
		TimeSpan estimate,
		float correlation,
		float minCorrelationForNewEstimate,
		bool roundTripLatencyToUpdate )
	{
		// This is set on every call, including calls that are then rejected for low correlation,
		// so AdaptingRoundTripLatency can switch back to the fallback chain straight away.
		PlaybackAudibleInMic = roundTripLatencyToUpdate;
		DateTime timeNow = DateTime.Now;

		// NaN or weak correlation counts as silence: it records the time and may drop the running
		// estimate, but it never stores a sample.
		if ( float.IsNaN( correlation ) || correlation < minCorrelationForNewEstimate )
		{
			s_lastSilenceTime = timeNow;

			// With a 1 s interval, the estimate is dropped if no tone has been seen for more than
			// 1.5 s, or if the last tone began less than 3 s after the silence before it.
			if ( timeNow - s_lastToneTime > TimeExtensions.ScaleBy( s_roundTripLatencyMovingAverageUpdateInterval, 1.5 )
				|| s_silenceToToneDuration < TimeExtensions.ScaleBy( s_roundTripLatencyMovingAverageUpdateInterval, 3 ) )
				s_adaptingRoundTripLatency = null;

			return;
		}

		if ( PlaybackAudibleInMic ) {
			s_lastToneTime = timeNow;
			// s_lastSilenceTime is refreshed on every silent call, so this is the gap between the
			// most recent silent call and this tone.
			s_silenceToToneDuration = timeNow - s_lastSilenceTime;
		}

		// Before three samples exist, when no estimate is held, or when playback is not audible,
		// the raw estimate is used directly.
		if ( s_roundTripLatencyFrames.Count < 3 || !s_adaptingRoundTripLatency.HasValue || !PlaybackAudibleInMic )
			s_adaptingRoundTripLatency = estimate;

		// Firstly update the moving average.
		if ( timeNow - s_timeOfLastUpdate < s_roundTripLatencyMovingAverageUpdateInterval || !PlaybackAudibleInMic ) {
			return;
		}

		s_timeOfLastUpdate = timeNow;

		// The index starts at -1, so the first push lands in slot 0. With a size of 31, slot 30
		// wraps back to 0 and overwrites the oldest sample.
		int indexToUpdate = (s_roundTripLatencyCircularIndex + 1) % s_roundTripLatencyListSize;

		// Indices go up one at a time from 0, so a slot beyond the end is always exactly Count and
		// can be appended.
		if ( indexToUpdate > s_roundTripLatencyFrames.Count - 1 )
		{
			s_roundTripLatencyFrames.Add( (float)estimate.TotalSeconds );
			s_roundTripLatencyCorrelations.Add( correlation );
		}
		else
		{
			s_roundTripLatencyFrames[indexToUpdate] = (float)estimate.TotalSeconds;
			s_roundTripLatencyCorrelations[indexToUpdate] = correlation;
		}
		s_roundTripLatencyCircularIndex = indexToUpdate;

		// Taking the median of all stored samples keeps a single outlier from moving the estimate.
		if ( s_roundTripLatencyFrames.Count >= 3 )
			s_adaptingRoundTripLatency = TimeExtensions.SecondsToTimeSpan( QuickMedian( s_roundTripLatencyFrames ) );

		// Early out if reporting latency is not pending.
		if ( !s_pendingReportingToServer )
			return;

		// Secondly, if collecting is complete update server.
		if ( s_roundTripLatencyFrames.Count >= s_roundTripLatencyListSize ) {
			float roundTripMedian = QuickMedian( s_roundTripLatencyFrames );
			float correlationMedian = QuickMedian( s_roundTripLatencyCorrelations );

			ReportLatencyToServer( roundTripMedian, correlationMedian );

			s_pendingReportingToServer = false;
		}
	}

	/// <summary>
	/// Timestamps are kept; only the samples, the index and the running estimate are cleared.
	/// </summary>
	public static void ResetEstimation()
	{
		s_adaptingRoundTripLatency = null;
		s_roundTripLatencyFrames.Clear();
		s_roundTripLatencyCorrelations.Clear();

		s_roundTripLatencyCircularIndex = -1;

		SetPendingReportingToServer( true );
	}

	/// <summary>
	/// Sorts a copy in the shared scratch array, so the circular buffer keeps its slot order. The
	/// same array serves both lists, which is why each list must stay within the size set in Init.
	/// It returns 0 for null or empty input.
	/// </summary>
	static float QuickMedian( List<float> list )
	{
		if ( list == null || list.Count == 0 )
			return 0;

		for ( int i = 0; i < list.Count; i++ )
			s_roundTripLatencyFramesCopy[i] = list[i];

		bool isSwapped = true;
		while ( isSwapped ) {

			isSwapped = false;

			for ( int i = 1; i < list.Count; i++ ) {
				if ( s_roundTripLatencyFramesCopy[i - 1] > s_roundTripLatencyFramesCopy[i] ) {
					var tmp = s_roundTripLatencyFramesCopy[i - 1];
					s_roundTripLatencyFramesCopy[i - 1] = s_roundTripLatencyFramesCopy[i];
					s_roundTripLatencyFramesCopy[i] = tmp;
					isSwapped = true;
				}
			}
		}

		// With Count 4, medianPos is 1 and the result averages sorted[1] and sorted[2]. With Count
		// 5 it returns sorted[2].
		var medianPos = (list.Count - 1) / 2;

		if ( list.Count % 2 == 0 )
			return 0.5f * ( s_roundTripLatencyFramesCopy[medianPos] + s_roundTripLatencyFramesCopy[medianPos + 1] );
		else
			return s_roundTripLatencyFramesCopy[medianPos];
	}

	#endregion /Outlier (median) proof moving average round-trip latency estimation.

	static void ReportLatencyToServer( float estimate, float correlation )
	{
	}

	/// <summary>
	/// Only the system keys are written when no devices are selected. The Android model is added
	/// only when the platform manager is an AndroidAudioManager.
	/// </summary>
	public static void GetAllKeys( IDictionary<string, object> p )
	{
		p["deviceModel"] = SystemInfo.deviceModel;
		p["operatingSystem"] = SystemInfo.operatingSystem;
		p["unityVersion"] = Application.unityVersion;
		p["unityEditor"] = false;

		AudioEngine audioEngine = AudioEngine.Instance;
		if ( !audioEngine.SelectedDevices.HasValue )
			return;

		AudioDeviceInfo selectedDevices = audioEngine.SelectedDevices.Value;

		AudioDeviceRunState outputState = audioEngine.OutputState.Value;
		AudioDeviceRunState inputState = audioEngine.InputState.Value;

		p["ioDeviceType"] = selectedDevices.DeviceType;
		p["outputDeviceName"] = selectedDevices.OutputDevice;
		p["outputRawSampleRate"] = outputState.SampleRate;
		p["outputBufferSize"] = outputState.BufferSize;
		p["outputLatency"] = outputState.Latency;
		p["inputDeviceName"] = selectedDevices.InputDevice;
		p["inputPortName"] = audioEngine.SelectedInputDevice();
		p["inputRawSampleRate"] = inputState.SampleRate;
		p["inputResampledRate"] = AudioEngine.SampleRate;
		p["inputBufferSize"] = inputState.BufferSize;
		p["inputLatency"] = inputState.Latency;
		p["resampledRate"] = AudioEngine.SampleRate;
		var audioManager = SingletonBehaviour<PlatformAudioManager>.Instance;
		if ( audioManager != null ) {
			p["inputs"] = audioManager.Inputs.Select( x => (int)x ).ToArray();
			p["outputs"] = audioManager.Outputs.Select( x => (int)x ).ToArray();
		}

		var androidAM = audioManager as AndroidAudioManager;
		if ( androidAM != null )
			p["androidDeviceModel"] = androidAM.DeviceModel;
	}

	/// <summary>
	/// Call when DSP-relevant settings changes.
	/// </summary>
	public static void AudioSettingsChanged()
	{
		// The generic handler ignores its argument, so 0 only fills the type parameter.
		CriticalParameterChanged( 0 );
	}

	#region Leaves of graph of "properties of latency measurement"

	/// <summary>
	/// This adds zero, so the base input latency is only the engine's input latency converted at
	/// AudioEngine.SampleRate.
	/// </summary>
	static readonly TimeSpan BaseBufferImplicitPlatformLatency = TimeSpan.FromMilliseconds( 0 );

	/// <summary>
	/// Completely base audio settings, without additional information from device native engines.
	/// </summary>
	private static TimeSpan BaseInputLatency => BaseBufferImplicitPlatformLatency + TimeExtensions.FromSamplesAndRate( AudioEngine.Instance.InputState.Value.Latency, AudioEngine.SampleRate );

	/// <summary>
	/// Input latency.
	/// </summary>
	public static TimeSpan InputLatency
	{
		get
		{
			// Only on Android is the measured value used, which is half the settings-based round
			// trip. Other platforms get the base value cached in Init or on the last change.
			if ( Application.platform == RuntimePlatform.Android && s_platformInputLatency != null )
			{
				return s_platformInputLatency.Value;
			}

			return s_baseInputLatency;
		}
	}

	#endregion

	#region Other properties of latency

	/// <summary>
	/// Round-trip latency.
	/// </summary>
	public static TimeSpan RoundTripLatency { get { return AdaptingRoundTripLatency; } }
	/// <summary>
	/// Round-trip latency. Might change during measurement.
	/// </summary>
	public static TimeSpan AdaptingRoundTripLatency
	{
		get
		{
			// The running estimate is exposed only while playback is audible. Otherwise the fixed
			// chain below is used.
			if ( PlaybackAudibleInMic && s_adaptingRoundTripLatency.HasValue )
				return s_adaptingRoundTripLatency.Value;

			return NonAdaptingRoundTripLatency;
		}
	}
	/// <summary>
	/// Round-trip latency, that does not change even when PlaybackAudibleInMic is true.
	/// </summary>
	public static TimeSpan NonAdaptingRoundTripLatency
	{
		get
		{
			// The platform-reported value wins over the one measured for the current settings, and
			// the base value is the last fallback.
			return s_platformRoundTripLatency ?? s_roundTripLatency ?? s_baseRoundTripLatency;
		}
	}
	/// <summary>
	/// Round-trip latency, that also never changes while a run is initializing. Privaren's audio output may still audibly play with this value.
	/// </summary>
	public static TimeSpan RoundTripLatencyPreferringEstimate { get { return s_adaptingRoundTripLatency ?? NonAdaptingRoundTripLatency; } }

	/// <summary>
	/// Output latency.
	/// </summary>
	public static TimeSpan OutputLatency { get { return RoundTripLatency - InputLatency; } }

	#endregion

	#region Internal mechanism

	internal static TimeSpan? s_platformRoundTripLatency = null;
	static TimeSpan? s_roundTripLatency = null;
	static TimeSpan? s_platformInputLatency = null;
	static TimeSpan? s_adaptingRoundTripLatency = null;
	static TimeSpan s_baseInputLatency;
	static TimeSpan s_baseRoundTripLatency;

	/// <summary>
	/// Adds the output buffer latency, converted at the same sample rate, to the base input
	/// latency.
	/// </summary>
	static TimeSpan BaseRoundTripLatency { get { return BaseInputLatency + TimeExtensions.FromSamplesAndRate( AudioEngine.Instance.OutputState.Value.Latency, AudioEngine.SampleRate ); } }

	public static void Init( PlatformAudioManager platformManager, TimeSpan updateIntervalForRoundTripLatencyMovingAverage )
	{
		// CombineLatest emits whenever either state updates, so every update while both are
		// running triggers a recompute, not just the first one.
		UniRx.ObservableExtensions.Subscribe( AudioEngine.Instance.InputState.CombineLatest( AudioEngine.Instance.OutputState, ( x, y ) => x.Running && y.Running ).WhereTrue(), y => AudioSettingsChanged() );

		s_roundTripLatencyMovingAverageUpdateInterval = updateIntervalForRoundTripLatencyMovingAverage;
		// This keeps about 30 s of samples: an interval of 1 s gives 2*15+1 = 31 slots, and 0.5 s
		// gives 61. The odd count means a full buffer has a single middle element.
		s_roundTripLatencyListSize = Mathf.RoundToInt( (float)( 2 * ( 15 / s_roundTripLatencyMovingAverageUpdateInterval.TotalSeconds ) ) ) + 1;

		s_roundTripLatencyFrames.Clear();
		s_roundTripLatencyFrames.Capacity = s_roundTripLatencyListSize;

		s_roundTripLatencyCorrelations.Clear();
		s_roundTripLatencyCorrelations.Capacity = s_roundTripLatencyListSize;

		s_roundTripLatencyFramesCopy = new float[s_roundTripLatencyListSize];

		if ( platformManager != null ) {
			platformManager.InputsChanged += CriticalParameterChanged;
			platformManager.OutputsChanged += CriticalParameterChanged;
			platformManager.IOBufferDurationChanged += CriticalParameterChanged;
		}

		// Only the iOS manager also reports changes to its platform round trip.
		if ( platformManager is iosAudioManager ) {
			( (iosAudioManager)platformManager ).PlatformRoundTripLatencyChanged += CriticalParameterChanged;
		}

		// The getters read these cached fields, so they must be filled before any latency is
		// queried.
		s_baseInputLatency = BaseInputLatency;
		s_baseRoundTripLatency = BaseRoundTripLatency;

		UpdateParametersPastLeaves();
	}

	/// <summary>
	/// Being generic lets one handler subscribe to events with any argument type. Estimation is
	/// reset before the cached values are cleared and recomputed.
	/// </summary>
	static void CriticalParameterChanged<T>( T _ )
	{
		ResetEstimation();

		s_baseInputLatency = BaseInputLatency;
		s_platformInputLatency = null;
		s_baseRoundTripLatency = BaseRoundTripLatency;
		s_roundTripLatency = null;

		UpdateParametersPastLeaves();
	}

	/// <summary>
	/// The platform input latency is half the round trip measured for the current settings. When
	/// there is no value, or the lookup throws, both stay null and the getters fall back to base
	/// values.
	/// </summary>
	static void UpdateParametersPastLeaves()
	{
		try {
			var audioEngine = AudioEngine.Instance;

			s_roundTripLatency = LatencyMeasurement.GetLatencyForSettings( audioEngine );

			if ( s_roundTripLatency != null )
				s_platformInputLatency = s_roundTripLatency.Value.ScaleBy( 0.5 );
			else
				s_platformInputLatency = null;
		}
		catch ( Exception ) {
			s_roundTripLatency = null;
			s_platformInputLatency = null;
		}
	}

	static readonly List<float>	s_roundTripLatencyFrames = new List<float>();
	static readonly List<float>	s_roundTripLatencyCorrelations = new List<float>();
	static float[] s_roundTripLatencyFramesCopy;

	/// <summary>
	/// MinValue makes the first elapsed-time checks come out huge. The first estimate is then
	/// stored at once, and an early silence drops any running estimate.
	/// </summary>
	static DateTime s_timeOfLastUpdate = DateTime.MinValue;
	static DateTime s_lastSilenceTime = DateTime.MinValue;
	static DateTime s_lastToneTime = DateTime.MinValue;
	static TimeSpan s_silenceToToneDuration = TimeSpan.Zero;

	static int s_roundTripLatencyCircularIndex = -1; // Index will move to 0 in first push.
	static int s_roundTripLatencyListSize;
	static TimeSpan s_roundTripLatencyMovingAverageUpdateInterval;

	/// <summary>
	/// True from the start, so the first full buffer is reported.
	/// </summary>
	static bool s_pendingReportingToServer = true;

	#endregion
}
