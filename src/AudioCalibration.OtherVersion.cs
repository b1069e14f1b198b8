/*
 * Runs audio latency calibration. Show creates the singleton page and opens it with an optional
 * callback. Each Update reads the device state and shows the calibrate button only when no
 * headphone or volume issue is found. Calibrate starts a measurement behind a waiting screen. When
 * Update sees it Done, the results are stored for settings, the waiting screen stops, a failure
 * shows an error popup, and the page closes, passing the success flag to the callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AudioCalibration : AnimatedMenuPage<AudioCalibration>
{
    const string UnplugHeadphones = "Please unplug any headphones or external devices.\nYou can plug them back in after the calibration.";

    const string VolumeTooLow = "Please increase your volume level.";

    const string VolumeTooHigh = "Please decrease your volume level.";

    const float HeadphoneUnplugLatencyThreshold = 1.0f; // In seconds.

    public Text Message;

    public Button CalibrateButton;

    LatencyMeasurement.Result result;

    Action<bool> callback;

    float headphoneUnplugTime;

    bool headphonesPlugged = false;

    bool succeeded = false;

    public static void Show(Action<bool> action = null)
    {
        AudioCalibration.CreateInstance();

        AudioCalibration.Instance.ShowInstance(action);
    }

    void ShowInstance(Action<bool> action)
    {
        this.callback = action;

        this.Open();
    }

    protected override void Close()
    {
        base.Close();

        // Reports true only when a measurement finished successfully. The callback is cleared so
        // a second Close does not call it again.
        if (this.callback != null)
        {
            this.callback(this.succeeded);

            this.callback = null;
        }
    }

    public override void OnBackPressed()
    {
        this.Close();
    }

    protected override void Update()
    {
        base.Update();

        bool showCalibrateButton = false;

        switch (LatencyMeasurement.CheckDeviceState())
        {
        // Any state not listed below counts as ready and allows the calibrate button.
        default: 
            showCalibrateButton = true;

            if (this.headphonesPlugged)
            {
                // Headphones were just unplugged, remove the warning.
                this.headphoneUnplugTime = Time.realtimeSinceStartup;

                this.headphonesPlugged = false;
            }
            else if (this.CalibrateButton.gameObject.activeSelf)
            {
                // Headphones were never connected, clear the message.
                this.Message.text = string.Empty;
            }
            break;
        // An unknown state changes nothing in the message and leaves the button flag false, so the
        // button is hidden once the delay allows.
        case LatencyMeasurement.DeviceState.Unknown:
            break;
        case LatencyMeasurement.DeviceState.Headphone: 
            showCalibrateButton = false;

            this.Message.text = UnplugHeadphones;

            this.headphonesPlugged = true;
            break;
        case LatencyMeasurement.DeviceState.VolumeLow: 
            showCalibrateButton = false;

            this.Message.text = VolumeTooLow;
            break;
        case LatencyMeasurement.DeviceState.VolumeHigh: 
            showCalibrateButton = false;

            this.Message.text = VolumeTooHigh;
            break;
        }

        // Only show the calibrate button if no issues are found.
        // Note: we wait for a delay after headphone removal to avoid fitfull transitions. 
        var headphonesUnplugDelay = Time.realtimeSinceStartup - this.headphoneUnplugTime;

        // The button only toggles when the desired state differs from the current one and more
        // than one second has passed since headphones were unplugged. headphoneUnplugTime starts
        // at zero, so before any unplug the delay is the time since startup.
        if (this.CalibrateButton.gameObject.activeSelf != showCalibrateButton
            && headphonesUnplugDelay > HeadphoneUnplugLatencyThreshold
        ){
            this.CalibrateButton.gameObject.SetActive(showCalibrateButton);
        }

        // The measurement is polled every frame until it reports Done.
        if (this.result != null
            && this.result.Done
        ){

            LatencyMeasurement.StoreResultsForSettings(AudioEngine.Instance, result);
                      
            if (FeatureFlag.ImpulseResponseSending.IsEnabled)
            {
                // HACK sending the IR measurements here
                // because we don't want to change the LatencyMeasurement class.
                ImpulseResponderManager.SendImpulseResponseResult(result);
            }
            
            GenericWaitingScreen.StopWaiting();

            if (! this.result.Success)
            {
                GenericErrorPopup.Show("Something went wrong. You should probably run the calibration again from the app settings.");
            }

            // The success flag must be set before Close, which passes it to the callback.
            this.succeeded = this.result.Success;

            this.result.Reset();

            this.Close();
        }
    }

    public void Calibrate()
    {
        // A measurement that already exists blocks a second start, so repeated taps do not begin
        // parallel measurements.
        if (this.result != null)
        {
            return;
        }

        GenericWaitingScreen.StartWaiting(null, 
            "Calibrating… this can take a while.", 
            true, 
            false);

        this.result = LatencyMeasurement.MeasureLatency(AudioEngine.Instance);
    }
}
