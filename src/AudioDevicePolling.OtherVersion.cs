using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A Unity view component that handles polling for audio device changes
/// (only while active in the scene).
/// </summary>
public class AudioDevicePolling : MonoBehaviour
{
    /// <summary>
    /// This delegate hides System.Action&lt;T&gt; inside the class. The events start with an empty
    /// handler, so raising them needs no null check.
    /// </summary>
    public delegate void Action<T>(T value);
    public static event Action<string> InputConnected = delegate {};
    public static event Action<string> InputDisconnected = delegate {};
    public static event Action<string> OutputConnected = delegate {};
    public static event Action<string> OutputDisconnected = delegate {};

    // The amount of time between each polling attempt.
    private float pollingInterval = 2f;

    /// <summary>
    /// Starts at 0, so the first poll runs as soon as more than two real seconds have passed since
    /// startup.
    /// </summary>
    private float lastUpdateTime;

    private List<string> inputDevices;

    private List<string> outputDevices;

    private string previouslySelectedDeviceType = String.Empty;

    // HACK Shouldn't this just be a static thing from AudioSettings,
    // e.g. only loaded once and then saved to static variable?
    private string DeviceType
    {
        get
        {
            if (_audioEngine == null)
            {
                return null;
            }

            var deviceType = _audioEngine.SelectedDeviceType();

            if (String.IsNullOrEmpty(deviceType))
            {
                // HACK: workaround for when our audio engine is uninitialized but for some reason showing the UI
                // (e.g. Settings menu's InterfaceAudioMenu) returns a null selected device type.
                return previouslySelectedDeviceType;
            }
            else
            {
                return deviceType;
            }
        }
    }

    AudioEngine _audioEngine;

    void Start()
    {
        // Without an engine at Start, this component never polls, because _audioEngine is not set
        // anywhere else.
        if (AudioEngine.Instance != null)
        {
            _audioEngine = AudioEngine.Instance;

            inputDevices = _audioEngine.InputDevicesForType(DeviceType);

            outputDevices = _audioEngine.OutputDevicesForType(DeviceType);
        }
    }

    void Update()
    {
        // No polling happens on Windows standalone.
        if (PlatformDefines.StandaloneWin) { return; }
        if (_audioEngine == null) { return; }

        var currentRealTime = Time.realtimeSinceStartup;

        // The interval is counted from the end of the previous poll, and a poll needs strictly
        // more than two seconds.
        if (currentRealTime - lastUpdateTime > pollingInterval)
        {
            UpdateDevices(_audioEngine.InputDevicesForType(DeviceType), 
                          ref inputDevices,
                          AudioDevicePolling.InputConnected,
                          AudioDevicePolling.InputDisconnected);

            UpdateDevices(_audioEngine.OutputDevicesForType(DeviceType),
                          ref outputDevices,
                          AudioDevicePolling.OutputConnected,
                          AudioDevicePolling.OutputDisconnected);

            lastUpdateTime = Time.realtimeSinceStartup;
        }
    }

    void UpdateDevices(List<string> newDevices, 
        ref List<string> currentDevices, 
        Action<string> deviceConnectedHandler,
        Action<string> deviceDisconnectedHandler)
    {
        // Changes are detected by list length first. A device swapped for another at the same
        // count raises no event, though the stored list is still replaced. Except also collapses
        // duplicate names.
        if (newDevices.Count > currentDevices.Count)
        {
            var connectedDevices = newDevices.Except(currentDevices).ToList();

            foreach(var device in connectedDevices)
            {
                deviceConnectedHandler(device);
            }
        }
        else if (newDevices.Count < currentDevices.Count)
        {
            var disconnectedDevices = currentDevices.Except(newDevices).ToList();

            foreach (var device in disconnectedDevices)
            {
                deviceDisconnectedHandler(device);
            }
        }

        // Replaced on every poll, so the next comparison starts from the latest device list.
        currentDevices = newDevices;
    }
}
