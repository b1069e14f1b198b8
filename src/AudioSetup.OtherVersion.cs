using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using LanleTor;
using UniRx;

/// <summary>
/// Handles the user side of AudioEngine switching, this script is only meant to be a UI wrapper
/// for the AudioEngine itlself, the actual switching is handled from the AudioEngine class and is
/// exposed as a singleton.
/// </summary>
public class AudioSetup : MonoBehaviour 
{
	string selectedMidiSensitivityMode;
	List<string> midiSensitivityModes = new List<string>(); 
	
	public Slider volumeMasterSlider;
	public Slider volumeBackgroundSlider;

	public GameObject driverObject;
	public ScrollList driverList;

	public GameObject inputDeviceObject;
	public ScrollList inputDeviceList;

	public GameObject outputDeviceObject;
	public ScrollList outputDeviceList;

	public GameObject channelObject;
	public ScrollList channelList;

	public GameObject midiSensitivityObject;
	public ScrollList midiSensitivityList;

	public GameObject bufferSizeObject;
	public Slider bufferSizeSlider;
	public Text bufferSizeLabel;
	public Image bufferSizeSliderFill;
	public Color defaultBufferSizeColor;
	public Color warningBufferSizeColor;
	public GameObject infoButton;

	public GameObject expandButton;
	public ExpandableMenu expandScript;

	public GameObject calibration;

	List<int> bufferSizes;
	
	string previouslySelectedDeviceType = string.Empty;
	public bool initializeVUMeter;
	bool ready;
	bool failed;
	bool refreshOnUpdate;
	bool deviceSupportsMidi;
	bool shouldAddNoMidiInputButton;
	IDisposable recordingHandle;
	string previousInputSelection;

	const string MidiInputString = "MIDI Input";
	const string NoMidiDeviceSupportText = "Your device does not support MIDI";
	const string NoMidiDevicesText = "No MIDI Input"; // No controller connected

	public delegate void AudioSettingsChangedHandler();

	public static event AudioSettingsChangedHandler OnInputDeviceChanged = delegate {};
	public static event AudioSettingsChangedHandler OutputDeviceChanged = delegate {};

	public static event AudioSettingsChangedHandler OnInputDriverChanged;
	public static event AudioSettingsChangedHandler OnInputChannelChanged;
	public static event AudioSettingsChangedHandler OnMidiSensitivityChanged;

	public static event Action OnSettingsChanged;

	string DeviceType
	{
		get
		{
			var type = AudioEngine.Instance.SelectedDeviceType();

			var validTypes = AudioEngine.Instance.DeviceTypes();

			if(string.IsNullOrEmpty(type) || !validTypes.Contains(type))
			{
				// Used when the engine reports no type or one not in its list, e.g. while a newly
				// chosen driver has not started yet.
				return previouslySelectedDeviceType;
			}

			return type;
		}
	}

	/// <summary>
	/// Refreshes a list of audio setting options.
	/// </summary>
	/// <param name="list">List UI to be updated.</param>
	/// <param name="items">The items to be added to the list.</param>
	/// <param name="callback">Callback argument parameter is the name of the selected item.</param>
	/// <param name="defaultItem">The default selection.</param>
	private static void RefreshList(ScrollList list, List<string> items, Action<string> callback, string defaultItem)
	{
		// Item names become dictionary keys, so duplicate names in items throw ArgumentException.
		var dict = new Dictionary<string, Action>();
	
		foreach(string item in items)
		{
			dict.Add(item, () => callback(item));
		}
		
		list.PopulateList(dict, defaultItem);
	}

	// The device list will be refreshed on the next Update frame.
	void RefreshCallback()
	{
		// Only flags the refresh, so the UI is rebuilt from Update on the main loop whichever
		// thread raised the event.
		refreshOnUpdate = true;
	}

	/// <summary>
	/// Unity Start.   
	/// </summary>	
	protected void Start()
	{
		// Subscribed for the object's lifetime rather than in OnEnable, so an engine start while
		// the page is disabled still queues a refresh that runs once Update resumes.
		AudioEngine.EngineStarted += RefreshCallback;
	}

	/// <summary>
	/// Unity OnDestroy.
	/// </summary>
	protected void OnDestroy()
	{
		Disposable.SafeDispose(ref recordingHandle);

		AudioEngine.EngineStarted -= RefreshCallback;
	}

	/// <summary>
	/// Unity OnEnable.
	/// </summary>
	protected void OnEnable()
	{
		// Cached first so DeviceType has a fallback when the engine reports no valid type.
		previouslySelectedDeviceType = DeviceType;

		LoadMidiSensitivityModes();

		deviceSupportsMidi = AudioEngine.Instance.DeviceSupportsMidi();

		selectedMidiSensitivityMode = GameSettings.CurrentMidiInputEnabledType();

		RefreshUI();

		var feeder = DSPAudioDevice.InputFeeder();
		// The null check keeps to one recording request per enable; the handle is disposed in
		// OnDisable and OnDestroy.
		if(feeder != null && recordingHandle == null)
		{
			recordingHandle = feeder.RequestRecording();
		}

		if(initializeVUMeter)
		{
			SetTuningMode(true);
		}

		AudioDevicePolling.InputConnected += OnInputSetupChanged;
		AudioDevicePolling.InputDisconnected += OnInputSetupChanged;
		AudioDevicePolling.OutputConnected += OnOutputSetupChanged;
		AudioDevicePolling.OutputDisconnected += OnOutputSetupChanged;
		
		// Only piano can take MIDI input, so other instruments are forced off it and only piano
		// listens for new MIDI devices.
		if(ProfileManager.CurrentInstrument != Instrument.Piano)
		{
			var exerciseSong = DSPAudioDevice.ExerciseSong();
			exerciseSong.SetToMidiInput(false);
		}
		else
		{
			MidiDeviceManager.DevicesAdded += HandleMidiDeviceAdded;
		}
	}

	/// <summary>
	/// Unity OnDisable.
	/// </summary>
	protected void OnDisable()
	{
		Disposable.SafeDispose(ref recordingHandle);

		AudioDevicePolling.InputConnected -= OnInputSetupChanged;
		AudioDevicePolling.InputDisconnected -= OnInputSetupChanged;
		AudioDevicePolling.OutputConnected -= OnOutputSetupChanged;
		AudioDevicePolling.OutputDisconnected -= OnOutputSetupChanged;
		// Removed unconditionally; removing a handler that was never added to an event does
		// nothing.
		MidiDeviceManager.DevicesAdded -= HandleMidiDeviceAdded;

		if(initializeVUMeter)
		{
			SetTuningMode(false);
		}
	}

	private void LoadMidiSensitivityModes()
	{
		midiSensitivityModes = GameSettings.midiSensitivities.Keys.Select(x => x.ToString()).ToList();
	}

	private void HandleMidiDeviceAdded(List<string> obj)
	{
		RefreshInputDeviceList();
	}

	private void OnInputSetupChanged(string device)
	{
		RefreshInputDeviceList();
	}

	private void OnOutputSetupChanged(string device)
	{
		RefreshOutputDeviceList();
	}

	/// <summary>
	/// Unity Update.
	/// </summary>
	void Update()
	{
		// ready and failed are written by ChangeSetting's work; the waiting screen, refresh and
		// error popup are handled here on the main loop.
		if(ready)
		{
			GenericWaitingScreen.StopWaiting();
			RefreshUI();
			ready = false;

			if(failed)
			{
				GenericErrorPopup.Show("Failed to use the selected audio settings!");
				failed = false;
			}
		}

		if (refreshOnUpdate)
		{
			RefreshUI();
			refreshOnUpdate = false;
		}
		// RefreshInputDeviceList sets this flag before it repopulates the list, so the disabled
		// entry is appended here, after the list has been populated.
		if (shouldAddNoMidiInputButton)
		{
			AddDisabledButton (inputDeviceList, NoMidiDevicesText);
			shouldAddNoMidiInputButton = false;
		}
	}

	private void AddDisabledButton(ScrollList inputDeviceList, string text)
	{
		ScrollListItem disabledButton = inputDeviceList.AddItem(text);
		if (disabledButton != null)
		{
			disabledButton.emptyGraphic.enabled = false;
			disabledButton.button.interactable = false;
			disabledButton.image.enabled = false;
			disabledButton.text.color = Colors.Grey6;
		}
	}

	/// <summary>
	/// Refreshes all UI to the settings in the AudioEngine.
	/// </summary>
	void RefreshUI()
	{
		UpdateVolumeSliders();

		var exerciseSong = DSPAudioDevice.ExerciseSong();	

		var inputIsMultiDevice = AudioEngine.Instance.DeviceTypes().Count > 1;
		// Channels are hidden while input is MIDI, since a channel picks an audio input.
		var inputHasMultiChannel = AudioEngine.Instance.InputChannels().Count > 1 && exerciseSong.userInputType != UserInputType.Midi;
		var inputMidiEnabled = ProfileManager.CurrentInstrument == Instrument.Piano && exerciseSong.userInputType == UserInputType.Midi;

		if(driverObject.activeSelf != inputIsMultiDevice)
		{
			driverObject.SetActive(inputIsMultiDevice);
		}

		if(channelObject.activeSelf != inputHasMultiChannel)
		{
			channelObject.SetActive(inputHasMultiChannel);
		}

		if(midiSensitivityObject.activeSelf != inputMidiEnabled)
		{
			midiSensitivityObject.SetActive(inputMidiEnabled);
		}

		inputDeviceObject.SetActive(true);
		RefreshInputDeviceList();
		outputDeviceObject.SetActive(false); // There is no proper way to distinguish between ASIO input and output channels

		if(driverObject.activeSelf)
		{
			RefreshDriverList();
		}

		if(midiSensitivityObject.activeSelf)
		{
			RefreshMidiSensitivityList();
		}

		if(channelObject.activeSelf)
		{
			RefreshChannelList();
		}
		
		SetUpBufferSizeSlider();

		var latencyCanMeasure = LatencyMeasurement.CanMeasure();

		if(calibration.activeSelf != latencyCanMeasure)
		{
			calibration.SetActive(latencyCanMeasure);
		}

		// Drawers that decide whether the expand button shows; the input device and MIDI
		// sensitivity drawers are left out and never count.
		var managedDrawers = new GameObject[]
		{
			bufferSizeObject,
			driverObject,
			outputDeviceObject,
			channelObject,
			calibration,
		};
		
		var drawersActive = managedDrawers.Any(dObj => dObj.activeSelf);

		if(expandButton != null)
		{
			expandButton.SetActive(drawersActive);
			if(expandScript != null)
			{
				expandScript.enabled = drawersActive;
			}
		}
	}

	void UpdateVolumeSliders()
	{
		// Map the squared value to a linear slider value.
		volumeMasterSlider.value = Mathf.Sqrt(GameSettings.volumeMaster / 0.95f);
	}

	public void OnMasterVolumeChanged()
	{
		// Square the value to try and map it linear to perceived loudness
		var value = volumeMasterSlider.value;
		value *= value;

		// Saved to PlayerPrefs and GameSettings alike; a slider at 0.5 saves 0.25.
		PlayerPrefs.SetFloat("volumeMaster", value);
		GameSettings.volumeMaster = value;
	}

	/// <summary>
	/// Updates the InputDriver list with the current drivers, resets the selection highlight,
	/// and sets the item tags up for clicking.
	/// </summary>
	void RefreshDriverList()
	{
		RefreshList(driverList, AudioEngine.Instance.DeviceTypes(), OnDriverSelected, DeviceType);
	}

	/// <summary>
	/// Updates the Input device list with the current drivers, highlights the selected item
	/// and sets the item tags up for clicking.
	/// </summary>
	void RefreshInputDeviceList()
	{
		// The current audio driver type (ASIO, WAVE, DirectSound, etc).
		var type = DeviceType;

		// The input devices for the current driver type.
		var inputs = AudioEngine.Instance.InputDevicesForType(type);

		var IsPiano = ProfileManager.CurrentInstrument == Instrument.Piano;

		if (IsPiano)
		{
			if (MidiDeviceManager.Devices.Count > 0)
			{
				// The MIDI entry is offered only for piano with at least one MIDI device
				// connected; otherwise a disabled placeholder is added on the next Update.
				inputs.Add (MidiInputString);
			} 
			else
			{
				shouldAddNoMidiInputButton = true;
			}
		} 

		string deviceString;

		var exerciseSong = DSPAudioDevice.ExerciseSong();
		// While the song takes MIDI, the MIDI entry is highlighted instead of the audio device.
		if(exerciseSong.userInputType == UserInputType.Midi)
			deviceString = MidiInputString;
		else
			deviceString = AudioEngine.Instance.SelectedInputDevice();

		RefreshList(inputDeviceList, inputs, OnInputDeviceSelected, deviceString);
	}

	/// <summary>
	/// Updates the Output device list with the current drivers, highlights the selected item
	/// and sets the item tags up for clicking.
	/// </summary>
	void RefreshOutputDeviceList()
	{
		// The current audio driver type (ASIO, WAVE, DirectSound, etc).
		var type = DeviceType;
		var outputs = AudioEngine.Instance.OutputDevicesForType(type);

		RefreshList(outputDeviceList, outputs, OnOutputDeviceSelected, AudioEngine.Instance.SelectedOutputDevice());
	}

	/// <summary>
	/// Updates the Input channel list with the current drivers, highlights the selected item
	/// and sets the item tags up for clicking.
	/// </summary>
	void RefreshChannelList()
	{
		var isPiano = ProfileManager.CurrentInstrument == Instrument.Piano;

		RefreshList(channelList, AudioEngine.Instance.InputChannels(), OnChannelSelected, 
			AudioEngine.Instance.SelectedInput());

		if (isPiano && !deviceSupportsMidi)
		{
			AddDisabledButton (channelList, NoMidiDeviceSupportText);
		}
	}

	/// <summary>
	/// Updates the Midi sensitivity list with the available modes, highlights the selected item
	/// and sets the item tags up for clicking.
	/// </summary>
	void RefreshMidiSensitivityList()
	{
		selectedMidiSensitivityMode = GameSettings.CurrentMidiInputEnabledType();

		RefreshList(midiSensitivityList, midiSensitivityModes, OnMidiSensitivitySelected, selectedMidiSensitivityMode);
	}

	/// <summary>
	/// Sets up the buffer size slider. More or less since the DropDown
	/// is a turd, we need a slider that can start from the default 
	/// and update labels appropriately.
	/// </summary>
	void SetUpBufferSizeSlider()
	{
		// On iOS only piano gets the buffer slider.
		if (PlatformDefines.IOS && ProfileManager.CurrentInstrument != Instrument.Piano)
		{
			bufferSizeObject.SetActive(false);
		}
		else
		{
			if (bufferSizes == null) 
			{
				// If the buffer sizes list was not created yet, do it now
				bufferSizes = new List<int>();
			}
			else 
			{
				// If it was, clear it, the size might change over time.
				bufferSizes.Clear();
			}
		
			bufferSizes = AudioEngine.Instance.BufferSizes();
		
			// With fewer than two sizes there is no range to slide over, so the control is hidden.
			if (bufferSizes.Count < 2) 
			{
				bufferSizeObject.SetActive(false);
				return;
			}
		
			// Sorted so the slider index grows with buffer size; the slider holds the index, not
			// the size.
			bufferSizes.Sort();
			int size = AudioEngine.Instance.InputBufferSize();
			int index = bufferSizes.IndexOf(size);

			if (index == -1) 
			{
				// When the current size is not offered, the middle entry is applied, e.g. index 2
				// of four sizes.
				index = bufferSizes.Count / 2;
				ChangeSetting(null, null, null, null, bufferSizes[index]);			
			}

			// Make sure we are using integers.
			bufferSizeSlider.wholeNumbers = true;
			bufferSizeSlider.minValue = 0;
			bufferSizeSlider.maxValue = bufferSizes.Count - 1;
			bufferSizeSlider.value = index;
			bufferSizeLabel.text = size.ToString();
		
			bufferSizeObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// Called when a new audio driver type is selected.
	/// </summary>
	/// <param name="type">Type.</param>
	public void OnDriverSelected(string type)
	{
		// Check if something needed to be changed
		if (AudioEngine.Instance.SelectedDeviceType() != type) 
		{
			ResetUserInputCalibration();

			// This will change the driver, input and output devices.
			ChangeSetting(deviceType: type);

			if(OnInputDriverChanged != null)
			{
				OnInputDriverChanged();
			}
		}
	}

	/// <summary>
	/// Used by the Input Device List buttons to set a new input device.
	/// </summary>
	/// <param name="device">Device.</param>
	public void OnInputDeviceSelected(string device)
	{
		var exerciseSong = DSPAudioDevice.ExerciseSong();
		if(device == MidiInputString)
		{
			// With MIDI devices present only the song's input is switched, with no engine change.
			// With none, the previous selection is re-applied; if there was none, the null keeps
			// the current device in ChangeSetting.
			if(MidiDeviceManager.Devices.Count > 0)
			{
				exerciseSong.SetToMidiInput(true);
				previousInputSelection = device;
				RefreshUI();
				return;
			}
			else
				device = previousInputSelection;
		}
		
		// Check if something needed to be changed
		if (AudioEngine.Instance.SelectedInputDevice() != device || 
				exerciseSong.userInputType == UserInputType.Midi || 
				exerciseSong.userInputType == UserInputType.Disabled) 
		{
			// Reached even for the same device when input is MIDI or disabled, so picking it
			// switches the song back to audio input.
			ResetUserInputCalibration();
			
			exerciseSong.SetToMidiInput(false);
			
			// This will change the driver, input and output devices.
			ChangeSetting(inputDevice: device);

			previousInputSelection = device;
			
			OnInputDeviceChanged();
		}	
	}

	/// <summary>
	/// Used by the Output Device List buttons to set a new output device.
	/// </summary>
	/// <param name="device">Device.</param>
	public void OnOutputDeviceSelected(string device)
	{
		// Check if something needed to be changed
		if (AudioEngine.Instance.SelectedOutputDevice() != device) 
		{		
			ResetUserInputCalibration();
		
			// This will change the driver, input and output devices.
			ChangeSetting(outputDevice: device);

			OutputDeviceChanged();
		}
	}

	/// <summary>
	/// Used by the Input Channel List buttons to set a new input channel.
	/// </summary>
	/// <param name="channel">Channel.</param>
	public void OnChannelSelected(string channel)
	{
		// Check if something needed to be changed
		if (AudioEngine.Instance.SelectedInput() != channel) 
		{
			ResetUserInputCalibration();

			// This will change the driver, input and output devices.
			ChangeSetting(input: channel);

			if(OnInputChannelChanged != null)
			{
				OnInputChannelChanged();
			}
		}	
	}

	/// <summary>
	/// Used by the Midi Sensitivity List buttons to set a new midi sensitivity.
	/// </summary>
	/// <param name="channel">Channel.</param>
	public void OnMidiSensitivitySelected(string channel)
	{
		// Check if something needed to be changed
		if (selectedMidiSensitivityMode != channel)
		{
			// channel here holds a sensitivity mode name taken from the
			// GameSettings.midiSensitivities keys.
			GameSettings.SetMidiInputEnabledType(channel);

			selectedMidiSensitivityMode = channel;

			if (OnMidiSensitivityChanged != null)
			{
				OnMidiSensitivityChanged();
			}
		}	
	}

	/// <summary>
	///  Called when the slider is at the new position.
	/// </summary>
	public void OnBufferSizeValueChanged() 
	{
		// wholeNumbers keeps the value an integer index into bufferSizes.
		int size = (int)bufferSizeSlider.value;
		bufferSizeLabel.text = bufferSizes[size].ToString();

		// Any size other than the engine default is drawn in the warning color and shows the info
		// button.
		var audioEngine = AudioEngine.Instance;

		// Show different colors if this buffer size is problematic.
		if(audioEngine != null && bufferSizes[size] == audioEngine.DefaultBufferSize())
		{
			bufferSizeLabel.color = defaultBufferSizeColor;
			bufferSizeSliderFill.color = defaultBufferSizeColor;

			if(infoButton.activeSelf)
			{
				infoButton.SetActive(false);
			}
		} 
		else 
		{
			bufferSizeLabel.color = warningBufferSizeColor;
			bufferSizeSliderFill.color = warningBufferSizeColor;

			if(!infoButton.activeSelf)
			{
				infoButton.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Called when pointer left the slider.
	/// </summary>
	public void OnBufferSizePointerUp() 
	{
		int size = (int)bufferSizeSlider.value;
		// Applied only on release, so dragging does not restart the engine at every step.
		ChangeSetting(null, null, null, null, bufferSizes[size]);
	}

	/// <summary>
	/// Shows information about the buffer size.
	/// </summary>
	public void ShowBufferInfo()
	{
		GenericChoicePopup.Show("Warning", "Smaller buffer will decrease audio lag, but it may cause performance issues or audio glitches.\n" + 
			"Larger buffer will have longer audio lag, but better performance.", new string[] {"OK"});
	}
	
	/// <summary>
	/// Used by the Latency calibration button to open the calibration section.
	/// </summary>
	public void Calibrate()
	{
		AudioCalibration.Show();
	}
	
	/// <summary>
	/// Resets calibration, so a new calibration will be ran next time
	/// when starting the exercise.
	/// </summary>
	private void ResetUserInputCalibration()
	{
		// Clearing the device name makes the next exercise recalibrate; gain 1 and noise floor 0
		// are neutral values. Buffer size and MIDI sensitivity changes do not reset calibration.
		GameSettings.LastCalibratedDevice = string.Empty;
		GameSettings.UserInputGain = 1;
		GameSettings.UserInputNoiseFloor = 0;		
	}

	/// <summary>
	/// Sets the tuning mode off/on.
	/// VU meter needs to be visible when this is called.
	/// </summary>
	/// <param name="on">If set to <c>true</c> on.</param>
	private void SetTuningMode(bool on)
	{
		var exerciseSong = DSPAudioDevice.ExerciseSong();
		// The type name identifies this requester, pairing the switch-on in OnEnable with the
		// switch-off in OnDisable.
		exerciseSong.SetTuningMode(on, this.GetType().ToString());
	}
	
	/// <summary>
	/// This will change the audio settings according to the parameters.
	/// Parameters left null keep their current values.
	/// </summary>
	/// <param name="deviceType">The device type (WAVE, DSOUND, ASIO).</param>
	/// <param name="inputDevice">Name of the input device.</param>
	/// <param name="outputDevice">Name of the output device.</param>
	/// <param name="input">Name of the input.</param>
	/// <param name="bufferSize">The buffer size.</param>
	void ChangeSetting(string deviceType = null, string inputDevice = null, string outputDevice = null,
		string input = null, int? bufferSize = null)
	{
		// Wrap changes into a waiting screen. The threads may take a while, because the system may call Awake
		// on new prefabs and such. These will try to write error messages using Debug.LogError(..), which can
		// go through the Unity Errors-system, in turn sleeping and being quite slow. So do all this work in a thread.
		ThreadStart changeSettings = delegate 
		{
			var audioEngine = AudioEngine.Instance;

			// Nulls are filled from the engine when the delegate runs, not when ChangeSetting is
			// called, so on the worker thread they reflect the state at that moment.
			deviceType = deviceType ?? DeviceType;
			inputDevice = inputDevice ?? audioEngine.SelectedInputDevice();
			outputDevice = outputDevice ?? audioEngine.SelectedOutputDevice();
			input = input ?? audioEngine.SelectedInput();

			// Reset on every run, so a failure from an earlier change does not carry over.
			failed = false;
			var newDeviceType = false;

			// DeviceType falls back to previouslySelectedDeviceType, which is set just below
			// before SelectDevices, so later reads in this run already see the new driver.
			if(deviceType != DeviceType)
			{
				// If device type is given, but it's not the same as in the engine,
				// use the default devices returned by AudioEngine
				newDeviceType = true;

				previouslySelectedDeviceType = deviceType; //saving the device type manually because selecting devices will not change until the audio engine has started
				// A driver switch always uses that driver's default devices; any input or output
				// device passed with it is ignored.
				inputDevice = audioEngine.DefaultInputDeviceForType(deviceType);
				outputDevice = audioEngine.DefaultOutputDeviceForType(deviceType);

				failed = failed || !audioEngine.SelectDevices(deviceType, inputDevice, outputDevice);
			}
			else if( (inputDevice != audioEngine.SelectedInputDevice() ||
				outputDevice != audioEngine.SelectedOutputDevice()))
			{
				// If the devices are given, but have changed, switch them
				failed = failed || !audioEngine.SelectDevices(deviceType, inputDevice, outputDevice);
			}

			// The engine is restarted only for a channel or buffer size change; a driver or device
			// switch alone goes through SelectDevices.
			if( input != audioEngine.SelectedInput() || 
				(bufferSize.HasValue && bufferSize.Value != audioEngine.InputBufferSize()) )
			{
				// Fall back to the engine's default buffer size
				bufferSize = bufferSize ?? audioEngine.DefaultBufferSize();

				// If a new device type is selected, restart is necessary.
				// If a new channel is selected, restart is necessary.
				// If a new buffer size is selected, restart is necessary.
				var channelIndex = audioEngine.InputChannels().IndexOf(input);

				// The engine takes eight channel flags with exactly one set. A name not in the
				// list gives IndexOf -1, so channel 0 is used; a ninth or later channel also falls
				// back to channel 0.
				var enabledChannels = new bool[8];
				if(channelIndex >= 0 && channelIndex < 8)
				{
					enabledChannels[channelIndex] = true;
				}
				else
				{
					enabledChannels[0] = true;
				}

				failed = failed || !audioEngine.Start(bufferSize.Value, enabledChannels);
			}

			// Effects are reinitialised after every change, even when nothing was switched.
			AudioEffectsManager.ReInitialize();
			
			// If the setting change failed due to changing a new device type and the input wasn't effected, ignore.
			if(failed && newDeviceType)
				failed = false;

			// Set last so Update sees the final failed value; Update then stops the waiting
			// screen, refreshes and shows the error popup.
			ready = true;
		};

		// On macOS the change runs synchronously on the calling thread with no waiting screen;
		// Update still picks up ready on the next frame.
		if(PlatformDefines.StandaloneOSX)
		{
			changeSettings();
		}
		else
		{
			GenericWaitingScreen.StartWaiting(null, "Changing audio settings…", true, false, null);
			
			JNIRegisteredThread.Make(changeSettings).Start();
		}

		// Raised as soon as the work is started, so where the thread is used listeners may run
		// before the new settings are applied.
		if(OnSettingsChanged != null)
		{
			OnSettingsChanged();
		}
	}
}
