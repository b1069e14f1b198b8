/*
 * Runs the audio latency calibration page and reports its outcome through an observable. Show
 * opens the page and stores a SessionParameters whose callback emits the result and completes;
 * disposing the subscription closes the page. Each frame, Update reads the device state to set the
 * prompt and to show or hide the calibrate button. Calibrate runs the measurement behind a waiting
 * screen. Success stores the results and closes, while errors show a popup whose choices close
 * with or without forcing success.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class AudioCalibration : AnimatedMenuPage<AudioCalibration>
{
	private const string UnplugHeadphones = "Please unplug any headphones or external devices.\nYou can plug them back in after the calibration.";
	private const string VolumeTooLow = "Please increase your volume level.";
	private const string VolumeTooHigh = "Please decrease your volume level.";
	private const string ReadyToCalibrate = "Please press the button below.";

	public Text Message;
	public Button CalibrateButton;
	SessionParameters sessionParameters;

	float headphoneUnplugTime;
	/// <summary>
	/// Seconds that must pass after a recorded headphone unplug before the button may change
	/// visibility.
	/// </summary>
	const float HeadphoneUnplugLatencyThreshold = 1f;
	bool headphonesPlugged;

	public static IObservable<bool> ShowIfNeedCalibrating(bool allowForceContinue = false)
	{
		// When no measurement is needed, the observable emits true at once and the page is never
		// opened.
		return LatencyMeasurement.ShouldMeasure() ? Show(allowForceContinue) : Observable.Return(true);
	}

	/// <summary>
	/// Show the calibrating page
	/// </summary>
	/// <param name="allowForceContinue"></param>
	/// <returns>Observable, true if calibration was a success</returns>
	public static IObservable<bool> Show(bool allowForceContinue = false)
	{
		return Observable.Create<bool>(observer =>
		{
			CreateInstance();
			Instance.Open();
			Instance.sessionParameters = new SessionParameters(success=>
			{
				observer.OnNext(success);
				observer.OnCompleted();
			}, allowForceContinue);
			return Disposable.FromAction(() =>
			{
				if (Instance != null) Instance.Close();
			});
		});
	}

	private void CloseWithCallback(bool forced)
	{
		Close();
		// A forced close always reports true. Back presses and ordinary closes report the stored
		// flag, which stays false unless a measurement succeeded.
		var success = forced ? true : sessionParameters.measurementSuccessful;
		if (sessionParameters.callback != null) sessionParameters.callback(success);
	}

	public override void OnBackPressed()
	{
		CloseWithCallback(false);
	}

	protected override void Update()
	{
		base.Update();

		var active = false;
		switch (LatencyMeasurement.CheckDeviceState())
		{
			// Unknown states are handled like ReadyToMeasure.
			default:
			case LatencyMeasurement.DeviceState.ReadyToMeasure:
				active = true;
				// On the first ReadyToMeasure frame after a peripheral state, only the unplug time
				// is recorded; the ready message is set on later frames, and only while the button
				// is showing.
				if (headphonesPlugged)
				{
					// Measure time to unplug headphones
					headphoneUnplugTime = Time.realtimeSinceStartup;
					headphonesPlugged = false;
				}
				else if (CalibrateButton.gameObject.activeSelf)
				{
					Message.text = ReadyToCalibrate;
				}
				break;
			case LatencyMeasurement.DeviceState.PeripheralPluggedIn:
				Message.text = UnplugHeadphones;
				headphonesPlugged = true;
				break;
			case LatencyMeasurement.DeviceState.VolumeTooLow:
				Message.text = VolumeTooLow;
				break;
			case LatencyMeasurement.DeviceState.VolumeTooHigh:
				Message.text = VolumeTooHigh;
				break;
			// NotInitialized keeps the message, but active stays false, so the button gets hidden.
			case LatencyMeasurement.DeviceState.NotInitialized:
				break;
		}

		var timeSinceHeadphonesUnplugged = Time.realtimeSinceStartup - headphoneUnplugTime;
		// Visibility changes only once more than a second has passed since the recorded unplug.
		// For example, if unplugged at 10.0 s, the button cannot change until after 11.0 s. This
		// check also applies when hiding the button.
		if (CalibrateButton.gameObject.activeSelf != active && timeSinceHeadphonesUnplugged > HeadphoneUnplugLatencyThreshold) CalibrateButton.gameObject.SetActive(active);
	}

	private void OnMeasurementDone(LatencyMeasurement.Result result)
	{
		sessionParameters.measurementSuccessful = true;
		LatencyMeasurement.StoreResultsForSettings(AudioEngine.Instance, result);
		// Send result to server
		if ((bool)VariableDeclarations.Dsp.ImpulseResponseSending)
		{
			result.UploadImpulseResponse(null);
		}
		CloseWithCallback(false);
	}

	private void OnMeasurementError(Exception e)
	{
		sessionParameters.measurementSuccessful = false;
		// Non-timeout errors go straight to the popup. A timeout first pauses the engine, waits
		// 500 ms and resumes it before the popup appears.
		IObservable<Unit> o = Observable.Return(Unit.Default);
		if (e is TimeoutException)
		{
			Debug.LogError("Calibration has timed out.");
			Analytics.SendEvent("Calibration Timeout", null);
			o = AudioEngine.Instance.Pause().Delay(TimeSpan.FromMilliseconds(500)).ContinueWith(_ => AudioEngine.Instance.Resume());
		}
		o.Subscribe(_ =>
		{
			if (sessionParameters.allowForceContinue)
			{
				// The second action forces success, while the first reports the failed
				// measurement.
				AudioCalibrationErrorPopup.Show(() => CloseWithCallback(false), () => CloseWithCallback(true));
			}
			else
			{
				GenericErrorPopup.Show("Something went wrong with the calibration. Privaren will not work properly unless correctly calibrated. You can retry the calibration from the app settings.", () => CloseWithCallback(false));
			}
		});
	}

	public void Calibrate()
	{
		var measurementObservable = LatencyMeasurement.MeasureLatency(AudioEngine.Instance);
		GenericWaitingScreen.ShowFor(measurementObservable, OnMeasurementDone, OnMeasurementError,
			"Calibrating… this can take a while.");
	}

	class SessionParameters
	{
		public bool measurementSuccessful;
		public Action<bool> callback;
		public bool allowForceContinue;

		public SessionParameters(Action<bool> callback, bool allowForceContinue)
		{
			this.callback = callback;
			this.allowForceContinue = allowForceContinue;
		}
	}
}
