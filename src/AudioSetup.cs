/*
 * Builds the audio settings panel by binding sliders and scroll lists to reactive streams from the
 * audio engine, the MIDI services and the platform audio managers. Each list gets an IListState
 * that supplies its options, whether it is visible, and how a choice is applied. Every apply goes
 * through ApplySetting, which raises the shared applyingChanges flag. While that flag is up, the
 * per-frame uiSampler stops ticking, so the sampled UI streams hold their last values. Each
 * section reports an active stream into one shared list, and Start combines that list to decide
 * whether the expand button is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class AudioSetup : MonoBehaviour
{
    #region Configuration
    public Slider volumeMasterSlider;
    public Slider volumeSoundEffectSlider;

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

    public GameObject microphonePermissionSettingsObject;
    public GameObject microphonePermissionSwitchObject;
    public Button microphonePermissionResetButton;

    public Selectable infoButton;
    public GameObject expandButton;
    public ExpandableMenu expandScript;
    public GameObject calibration;
    #endregion

    #region Constants
    private const string MidiInputString = "MIDI Input";
    private const string NoMidiDeviceSupportText = "Your device does not support MIDI";
    private const string NoMidiDevicesText = "No MIDI Input";
    #endregion

    #region Fields
    /// <summary>
    /// Shared frame clock that the UI streams use with Sample; frames are dropped while
    /// applyingChanges is true, so no list or visibility update reaches the UI during an apply.
    /// </summary>
    private readonly IObservable<Unit> uiSampler;
    /// <summary>
    /// Set by ApplySetting before an apply starts and cleared when the apply terminates, whether it
    /// completes or fails.
    /// </summary>
    private bool applyingChanges;

    private MidiDeviceManager midiDeviceManager;
    private MidiAvailability midiStatus;
    #endregion

    #region Constructors
    public AudioSetup()
    {
        // Publish().RefCount() shares one EveryUpdate subscription among all samplers instead of
        // opening one per Sample call.
        uiSampler = Observable.EveryUpdate().Where(_ => !applyingChanges)
            .AsUnitObservable().Publish().RefCount();
    }
    #endregion

    #region Events
    /// <summary>
    /// Each event starts with an empty handler so the state classes can invoke it directly without
    /// a null check.
    /// </summary>
    public static event Action OnInputDeviceChanged = () => { };
    public static event Action OnInputDriverChanged = () => { };
    public static event Action OnInputChannelChanged = () => { };
    public static event Action OutputDeviceChanged = () => { };

    public static event Action OnSettingsChanged = () => { };
    #endregion

    #region UI Setup
    /// <summary>
    /// Wires one list section and returns a CompositeDisposable that owns every subscription, plus
    /// the state itself if it is disposable. The section's visibility stream is also appended to
    /// activeStates for the expand-button logic in Start.
    /// </summary>
    private IDisposable SetUpListState(
        ScrollList list, GameObject listObject, IListState state,
        IList<IObservable<bool>> activeStates, bool manualApply = true)
    {
        UniRx.CompositeDisposable disposables = new UniRx.CompositeDisposable();

        if (state is IDisposable disposeState)
        {
            disposables.Add(disposeState);
        }

        // DistinctUntilChanged drops repeated flags, Sample limits updates to frames when no apply
        // is running, and the shared stream feeds both SetActive and activeStates.
        IObservable<bool> activeState = state
            .Active.DistinctUntilChanged()
            .Sample(uiSampler).Publish().RefCount();
        
        activeStates.Add(activeState);

        activeState.Subscribe(listObject.SetActive).AddTo(disposables);

        // Signalled when applying a selection fails; it is handed to the list only when
        // manualApply is true, so for the driver list the signal goes nowhere.
        Subject<Unit> hideMenu = new Subject<Unit>();

        // Null selections are ignored. ApplySelection is called at once, so any side effects it
        // runs before returning happen before ApplySetting sees the result.
        list.SelectionFromStates(state.State.Sample(uiSampler), manualApply ? hideMenu : null)
            .Where(x => x != null).Subscribe(x =>
            {
                ApplySetting(state.ApplySelection(x).DoOnError(_ =>
                {
                    hideMenu.OnNext(Unit.Default);
                }));
            }).AddTo(disposables);

        return disposables;
    }

    /// <summary>
    /// Drives the buffer-size slider: the label and colours track every slider move and every
    /// running size the engine reports, but the engine restarts only when the pointer is released.
    /// </summary>
    private IDisposable SetUpBufferSizes(AudioEngine audioEngine, IList<IObservable<bool>> activeStates)
    {
        UniRx.CompositeDisposable disposables = new UniRx.CompositeDisposable();

        // Replay(1) keeps the latest options and selected size, so the slider and the visibility
        // flag subscribe to one shared source.
        IObservable<SliderSelectionExtensions.State<int>> bufferSizeOptions = BufferSizeState(audioEngine).Replay(1).RefCount();

        IObservable<int> bufferSizeSelection = 
            bufferSizeSlider.SelectionFromStates(bufferSizeOptions).Publish().RefCount();
        
        // Only running input states count, so a stopped engine leaves the label showing the last
        // running size.
        IObservable<int> actualBufferSize = audioEngine.InputState
            .Where(r => r.Running).Select(r => r.BufferSize);

        // Slider moves and engine reports are merged, then paired with the latest selected device
        // to compare against its default size; nothing is emitted until a device has been
        // selected.
        IObservable<Tuple<int, AudioDeviceInfo>> warningBufferSize = bufferSizeSelection
            .Merge(actualBufferSize).CombineLatest(audioEngine.SelectedDevices, Tuple.Create);

        warningBufferSize.Subscribe(x =>
        {
            OnBufferSizeValueChanged(x.Item1, x.Item2.DefaultBufferSize);
        }).AddTo(disposables);
        
        // A pointer-up trigger is added to the slider at runtime to provide the release signal.
        IObservable<Unit> releaseSlider = bufferSizeSlider.gameObject.AddComponent<ObservablePointerUpTrigger>()
            .OnPointerUpAsObservable().AsUnitObservable();
        
        // Sample emits only if the slider produced a new value since the last release, so
        // releasing without moving does not restart the engine.
        bufferSizeSelection.Sample(releaseSlider).Subscribe(x =>
        {
            // Restarts with the new buffer size and no explicit input name, asking the engine to
            // reuse the input it used before.
            ApplySetting(audioEngine.Start(null, bufferSize: x, reusePreviouslyUsedInput: true));
        }).AddTo(disposables);

        // The slider section is shown only when more than one buffer size is offered.
        IObservable<bool> active = bufferSizeOptions
            .Select(x => x.Options.Count > 1).DistinctUntilChanged().Sample(uiSampler).Publish().RefCount();
        
        activeStates.Add(active);

        active.Subscribe(bufferSizeObject.SetActive).AddTo(disposables);

        return disposables;
    }

    /// <summary>
    /// Marks any size other than the device default as a warning. For example, 256 against a
    /// default of 512 turns the label and fill to the warning colour and shows the info button,
    /// while 512 restores the default colour and hides it. The activeSelf checks skip SetActive
    /// calls that would change nothing.
    /// </summary>
    public void OnBufferSizeValueChanged(int bufferSize, int defaultBufferSize)
    {
        bufferSizeLabel.text = bufferSize.ToString();
        if (bufferSize == defaultBufferSize)
        {
            bufferSizeLabel.color = defaultBufferSizeColor;
            bufferSizeSliderFill.color = defaultBufferSizeColor;
            if (infoButton.gameObject.activeSelf)
            {
                infoButton.gameObject.SetActive(false);
            }
        }
        else
        {
            bufferSizeLabel.color = warningBufferSizeColor;
            bufferSizeSliderFill.color = warningBufferSizeColor;
            if (!infoButton.gameObject.activeSelf)
            {
                infoButton.gameObject.SetActive(true);
            }
        }
    }

    public void ShowBufferInfo()
    {
        GenericChoicePopup.Show("Warning",
            "Smaller buffer will decrease audio lag, but it may cause performance issues or audio glitches.\nLarger buffer will have longer audio lag, but better performance.",
            new[] { "OK" }, null, false);
    }

    /// <summary>
    /// Pairs the engine's running buffer size with the selected device's sizes sorted ascending;
    /// for example, sizes [512, 128, 256] become options [128, 256, 512]. CombineLatest emits only
    /// after both a running state and a device selection have arrived.
    /// </summary>
    private static IObservable<SliderSelectionExtensions.State<int>> BufferSizeState(AudioEngine audioEngine)
    {
        IObservable<List<int>> options = audioEngine.SelectedDevices
            .Select(info => info.BufferSizes.OrderBy(x => x).ToList());

        IObservable<int> currentBufferSize = audioEngine.InputState.Where(r => r.Running)
            .Select(r => r.BufferSize);

        return currentBufferSize.CombineLatest(options, (selection, buffers) =>
          new SliderSelectionExtensions.State<int>(selection, buffers));
    }

    private void Awake()
    {
        // The master volume slider is hidden on mobile platforms.
        if (PlatformDefines.Mobile)
        {
            volumeMasterSlider.gameObject.SetActive(false);
        }

        Tooltips.Hint(infoButton,
            "A smaller buffer will decrease audio lag, but it may cause performance issues or audio glitches.",
            TooltipSide.Right, false, false, 0f, null);
    }

    /// <summary>
    /// Zenject supplies the MIDI services here; Start reads both fields, so they must be set before
    /// Start runs.
    /// </summary>
    [Inject]
    private void Initialize(MidiDeviceManager midiDeviceManager, MidiAvailability midiStatus)
    {
        this.midiDeviceManager = midiDeviceManager;
        this.midiStatus = midiStatus;
    }

    /// <summary>
    /// Creates each list section, picks the input-device state by platform, restores the volume
    /// sliders and subscribes the expand-button logic; every subscription is tied to this
    /// component's lifetime with AddTo(this).
    /// </summary>
    protected void Start()
    {
        AudioEngine audioEngine = AudioEngine.Instance;

        List<IObservable<bool>> activeStates = new List<IObservable<bool>>();

        // The driver state is kept in a local because the desktop input state consumes its
        // Selection stream. The driver list applies with manualApply false, so no hide signal is
        // passed to it.
        AudioDriverState driverState = new AudioDriverState(audioEngine);
        SetUpListState(driverList, driverObject, driverState, activeStates, manualApply: false)
            .AddTo(this);

        SetUpListState(channelList, channelObject, new AudioInputChannelState(audioEngine), activeStates)
            .AddTo(this);
                
        SetUpListState(midiSensitivityList, midiSensitivityObject, new MidiSensitivityState(midiStatus), activeStates)
            .AddTo(this);

        // The output device section is always hidden here.
        outputDeviceObject.SetActive(false);

        IListState inputDeviceState;

        if (PlatformDefines.IOS)
        {
            inputDeviceState = new IOSAudioInputState(
                audioEngine, midiDeviceManager, midiStatus,
                PlatformAudioManager.Instance as iosAudioManager);
        }
        else if (PlatformDefines.Android)
        {
            inputDeviceState = new AndroidAudioInputState(
                audioEngine, midiDeviceManager, midiStatus, PlatformAudioManager.Instance);
        }
        else
        {
            // On desktop, the input list follows the driver chosen in the driver list as well as
            // the engine's selected device type.
            inputDeviceState = new AudioInputState(
                audioEngine, midiDeviceManager, midiStatus,
                driverState.Selection);
        }
        
        SetUpListState(inputDeviceList, inputDeviceObject, inputDeviceState, activeStates)
            .AddTo(this);
                
        SetUpBufferSizes(audioEngine, activeStates).AddTo(this);

        // The sliders show the square root of the stored volume; for example, a stored master
        // volume of 0.2375 gives 0.2375 / 0.95 = 0.25, and a slider value of 0.5.
        volumeMasterSlider.value = Mathf.Sqrt(PrivarenSettings.volumeMaster / 0.95f);

        volumeSoundEffectSlider.value = Mathf.Sqrt(PrivarenSettings.SoundEffectVolume);

        // Calibration availability is fixed at start, so it enters activeStates as a single
        // constant value.
        bool hasAudioInput = LatencyMeasurement.CanMeasure();
        activeStates.Add(Observable.Return(hasAudioInput));
        calibration.SetActive(hasAudioInput);

        // CombineLatest waits until every section has reported once. The expand button is shown if
        // any section is visible, and is hidden only when all of them are hidden, including
        // calibration.
        activeStates.CombineLatest().Select(states => states.Any(state => state)).DistinctUntilChanged()
            .Subscribe(active =>
            {
                if(expandButton != null)
                {
                    expandButton.SetActive(active);
                    if(expandScript != null)
                    {
                        expandScript.enabled = active;
                    }
                }
            }).AddTo(this);

    }

    /// <summary>
    /// Shows a waiting screen for the apply, then raises OnSettingsChanged for each result or shows
    /// an error popup on failure. Results are delayed by 200 ms, and applyingChanges is cleared
    /// only when the delayed stream terminates, so UI sampling stays paused until then.
    /// </summary>
    private void ApplySetting(IObservable<Unit> settingObservable)
    {
        applyingChanges = true;

        GenericWaitingScreen.ShowFor(settingObservable
            .Delay(TimeSpan.FromMilliseconds(200.0)).DoOnTerminate(() =>
            {
                applyingChanges = false;
            }),
            _ =>
            {
                OnSettingsChanged();
            },
            _ =>
            {
                GenericErrorPopup.Show("Failed to use the selected audio settings!");
            },
            "Changing audio settings…");
    }
    #endregion

    #region UI Event Handlers
    private void RefreshMicPermissionSimulationUI()
    {
    }

    public void ChangeSimulatedMicrophonePermission(bool value)
    {
    }

    public void ResetSimulatedMicrophonePermission()
    {
    }

    /// <summary>
    /// The slider value is squared before it is saved and applied, so the slider behaves
    /// quadratically; a slider value of 0.5 stores a volume of 0.25.
    /// </summary>
    public void OnMasterVolumeChanged()
    {
        float value = volumeMasterSlider.value;
        value *= value;
        PlayerPrefs.SetFloat("volumeMaster", value);
        PrivarenSettings.volumeMaster = value;
    }

    /// <summary>
    /// Squared like the master volume, but written only to the settings object, not to PlayerPrefs.
    /// </summary>
    public void OnSoundEffectVolumeChanged()
    {
        float value = volumeSoundEffectSlider.value;
        value *= value;
        PrivarenSettings.SoundEffectVolume = value;
    }

    #endregion
    #region Calibration

    public void Calibrate()
    {
        // An empty Subscribe is enough to start the calibration flow that Show returns.
        AudioCalibration.Show().Subscribe();
    }

    /// <summary>
    /// Clears the stored calibrated device and resets gain to 1 and noise floor to 0; this runs
    /// before any non-MIDI input switch.
    /// </summary>
    private static void ResetUserInputCalibration()
    {
        PrivarenSettings.LastCalibratedDevice = string.Empty;
        PrivarenSettings.UserInputGain = 1.0f;
        PrivarenSettings.UserInputNoiseFloor = 0.0f;
    }
    #endregion

    #region List States
    /// <summary>
    /// Contract that SetUpListState relies on: Active decides visibility, State supplies the
    /// selected item and options, and ApplySelection returns the work for ApplySetting to run.
    /// </summary>
    private interface IListState
    {
        IObservable<bool> Active { get; }

        IObservable<ScrollListSelectionExtensions.State> State { get; }

        IObservable<Unit> ApplySelection(string selection);
    }

    private class AudioDriverState : IListState
    {
        #region Private Fields
        private readonly AudioEngine audioEngine;
        private readonly Subject<string> selection = new Subject<string>();
        #endregion

        #region Constructors

        public AudioDriverState(AudioEngine audioEngine)
        {
            this.audioEngine = audioEngine;
            // Pairs the engine's selected device type with every driver that has at least one
            // input device; the driver list is gathered once with ToList. Replay(1) lets both
            // Active and the list share the latest state.
            State = audioEngine.SelectedDevices.CombineLatest(
                audioEngine.GetDeviceTypes()
                    .Where(deviceType => deviceType.InputDevices.Count > 0)
                            .ToList(),
                    (selectedDevice, allDevices) => new ScrollListSelectionExtensions.State(
                        selectedDevice.DeviceType,
                        allDevices
                            .Select(device => device.Name)
                            .ToList()
                    )).Replay(1).RefCount();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Pushes each chosen driver name to AudioInputState, which merges it with the engine's own
        /// device type.
        /// </summary>
        public IObservable<string> Selection => selection.AsObservable();

        /// <summary>
        /// Publishes the name and raises OnInputDriverChanged immediately when called. It then
        /// finds the matching device type, selects its default input and output, reads the
        /// resulting device info, and starts the engine on that device's first input. If no type
        /// matches the name, First errors and the failure path in ApplySetting runs.
        /// </summary>
        public IObservable<Unit> ApplySelection(string selectedDriverName)
        {
            selection.OnNext(selectedDriverName);
            AudioSetup.OnInputDriverChanged();

            // wait until the driver state has been updated, then return
            return audioEngine.GetDeviceTypes().First(x => x.Name == selectedDriverName)
                .ContinueWith(driverType =>
                    audioEngine.SelectDevices(driverType.Name, driverType.DefaultInputDevice, driverType.DefaultOutputDevice).WithLatestFrom(
                        audioEngine.SelectedDevices, (_, device) => device)
                        .ContinueWith(selectedDeviceInfo =>
                            audioEngine.Start(inputName: selectedDeviceInfo.Inputs.First())
                                .AsUnitObservable()));
        }

        /// <summary>
        /// Shown when there is a real choice or nothing is selected; a single selected driver hides
        /// the section.
        /// </summary>
        public IObservable<bool> Active => State.Select(state => state.Options.Count > 1 || state.SelectedItem == null);

        public IObservable<ScrollListSelectionExtensions.State> State { get; private set; }

        #endregion
    }

    /// <summary>
    /// Shared input-device logic: it adds a MIDI entry to a platform-specific audio input list and
    /// routes each selection either to MIDI or to the subclass's audio switch.
    /// </summary>
    private abstract class ZeroAudioInputState : IListState
    {
        #region Private Fields
        protected readonly AudioEngine audioEngine;
        protected readonly MidiDeviceManager midiDeviceManager;
        protected readonly MidiAvailability midiStatus;
        #endregion

        #region Constructors and Destructors

        protected ZeroAudioInputState(AudioEngine audioEngine, MidiDeviceManager midiDeviceManager, MidiAvailability midiStatus) {
            this.audioEngine = audioEngine;
            this.midiDeviceManager = midiDeviceManager;
            this.midiStatus = midiStatus;
        }

        #endregion

        #region Non-Public Methods
        /// <summary>
        /// Choosing the MIDI entry only enables MIDI and finishes at once without touching the
        /// engine. Any other entry disables MIDI, resets calibration, and raises
        /// OnInputDeviceChanged for each value the subclass apply emits.
        /// </summary>
        public IObservable<Unit> ApplySelection(string selectedDeviceType)
        {
            if (selectedDeviceType == MidiInputString)
            {
                midiStatus.SetMidiAllowed(true);
                AudioSetup.OnInputDeviceChanged();
                return Observable.Return(Unit.Default);
            }
            else
            {
                midiStatus.SetMidiAllowed(false);
                AudioSetup.ResetUserInputCalibration();
                return ApplyAudioInputSelection(selectedDeviceType).Do(_ =>
                {
                    AudioSetup.OnInputDeviceChanged();
                });
            }
        }

        protected abstract IObservable<Unit> ApplyAudioInputSelection(string selectedDeviceType);

        #endregion

        #region Protected Properties

        /// <summary>
        /// The input-device section is always visible.
        /// </summary>
        public IObservable<bool> Active => Observable.Return(true);
        
        protected abstract IObservable<ScrollListSelectionExtensions.State> AudioState { get; }
        
        /// <summary>
        /// A new pipeline is built each time this property is read. Once all four sources have
        /// emitted, the MIDI entry replaces the selected item while MIDI is enabled. The entry is
        /// appended to the options only when the instrument supports MIDI and a device is
        /// connected. If the instrument supports MIDI but nothing is connected, a one-item notice
        /// array is passed instead.
        /// </summary>
        public IObservable<ScrollListSelectionExtensions.State> State
        {
            get
            {
                // The notice depends on whether MIDI is supported at all, not just on whether a
                // device is connected.
                string noMidiDeviceText = MidiDeviceManager.SupportsMidi ? NoMidiDevicesText : NoMidiDeviceSupportText;

                IObservable<bool> instrumentSupportsMidi = midiStatus.InstrumentSupportsMidi;

                IObservable<bool> deviceConnected = midiDeviceManager.Devices
                    .Select(d => d.Count > 0);
                
                return instrumentSupportsMidi
                    .CombineLatest(deviceConnected, AudioState, midiStatus.MidiEnabled,
                    (compatibleWithMidi, deviceIsConnected, currentSelection, midiSelected) =>
                    new ScrollListSelectionExtensions.State(
                        midiSelected ? MidiInputString : currentSelection.SelectedItem,
                        compatibleWithMidi && deviceIsConnected ? currentSelection.Options.Concat(MidiInputString.ToEnumerable()).ToList() : currentSelection.Options,
                        compatibleWithMidi && !deviceIsConnected ? new[] { noMidiDeviceText } : null
                    ));
            }
        }

        #endregion
    }

    private class AudioInputState : ZeroAudioInputState
    {
        public AudioInputState(AudioEngine audioEngine, MidiDeviceManager midiDeviceManager, MidiAvailability midiStatus,
            IObservable<string> driverObservable)
            : base(audioEngine, midiDeviceManager, midiStatus)
        {
            UniRx.IObservable<string> driverSetting = driverObservable
                .Merge(audioEngine.SelectedDevices.Select(x => x.DeviceType));

            // Replay(1) keeps the most recent driver name, from either the list or the engine, for
            // ApplyAudioInputSelection to read with Take(1).
            driverSourceState = driverSetting
                .Replay(1).RefCount();
        }

        private readonly IObservable<string> driverSourceState;

        /// <summary>
        /// Takes the current driver once, looks up its device type, and selects the chosen input
        /// with that driver's default output. It then starts the engine on the first input of the
        /// resulting device info.
        /// </summary>
        protected override IObservable<Unit> ApplyAudioInputSelection(string selectedDeviceType)
        {
            return driverSourceState.Take(1)
                .ContinueWith(selectedDriverType =>
                    audioEngine.GetDeviceTypes().First(x => x.Name == selectedDriverType))
                .ContinueWith(driverType =>
                    audioEngine.SelectDevices(driverType.Name, selectedDeviceType, driverType.DefaultOutputDevice)
                        .WithLatestFrom(audioEngine.SelectedDevices, (_, device) => device)
                        .ContinueWith(selectedDeviceInfo =>
                            audioEngine.Start(selectedDeviceInfo.Inputs.First())));
        }

        protected override IObservable<ScrollListSelectionExtensions.State> AudioState
        {
            get
            {
                // Polls the device types right away and then every second on the thread pool,
                // returning to the main thread before the results reach the UI.
                IObservable<IList<AudioDeviceTypeInfo>> deviceTypesObservable = Observable
                    .Timer(TimeSpan.Zero, TimeSpan.FromSeconds(1), Scheduler.ThreadPool)
                    .SelectMany(_ => audioEngine.GetDeviceTypes().ToList()).ObserveOnMainThread();

                return driverSourceState
                    .CombineLatest(audioEngine.SelectedDevices, deviceTypesObservable, (driverState, current, deviceTypes) =>
                    {
                        // An unknown driver name yields an empty option list rather than null.
                        List<string> inputDevices = deviceTypes.FirstOrDefault(x => x.Name == driverState)?.InputDevices
                            ?? new List<string>();

                        // if the driver state doesn't match the selected driver, it's not the focused driver any more
                        string selection = current.DeviceType == driverState ? current.InputDevice : null;

                        // DistinctUntilChanged depends on how State compares instances, and it
                        // keeps the one-second polling from re-emitting unchanged states.
                        return new ScrollListSelectionExtensions.State(selection, inputDevices);
                    }).DistinctUntilChanged();
            }
        }
    }

    private class AndroidAudioInputState : ZeroAudioInputState
    {
        #region Private Fields
        private readonly PlatformAudioManager audioManager;
        #endregion

        #region Constructors

        public AndroidAudioInputState(AudioEngine audioEngine, MidiDeviceManager midiDeviceManager, MidiAvailability midiStatus,
            PlatformAudioManager audioManager)
                : base(audioEngine, midiDeviceManager, midiStatus)
        {
            this.audioManager = audioManager;
        }
        #endregion


        #region Protected Properties and Methods

        /// <summary>
        /// Non-MIDI choices therefore only turn MIDI off and reset calibration, as the base class
        /// does, and then complete.
        /// </summary>
        protected override IObservable<Unit> ApplyAudioInputSelection(string selectedDeviceType)
        {
            // The driver for Android should be the one that is always valid!
            // In case a user asks for another driver, don't change anything.
            return Observable.Return(Unit.Default);
        }

        /// <summary>
        /// Emits the manager's current inputs first, then every InputsChanged event. Each emission
        /// becomes a one-item list holding the first input port name, which is also the selected
        /// item.
        /// </summary>
        protected override IObservable<ScrollListSelectionExtensions.State> AudioState => 
            Observable.FromEvent<List<PlatformAudioManager.InputPortType>>(
                handler => audioManager.InputsChanged += handler,
                handler => audioManager.InputsChanged -= handler)
            .StartWith(audioManager.Inputs)
            .Select(AudioInputDevice.FirstInputPortName)
            .Select(firstInputPortName =>
            {
                List<string> inputPorts = new List<string>()
                {
                    firstInputPortName
                };
                return new ScrollListSelectionExtensions.State(firstInputPortName, inputPorts);
            });
        #endregion
    }

    private class IOSAudioInputState : ZeroAudioInputState
    {
        #region Private Fields
        private iosAudioManager audioManager;
        #endregion

        #region Constructors

        public IOSAudioInputState(AudioEngine audioEngine, MidiDeviceManager midiDeviceManager, MidiAvailability midiStatus,
            iosAudioManager audioManager)
                : base(audioEngine, midiDeviceManager, midiStatus)
        {
            this.audioManager = audioManager;
        }
        #endregion

        #region Protected Properties

        /// <summary>
        /// The platform manager performs the switch, and its observable decides success or failure.
        /// </summary>
        protected override IObservable<Unit> ApplyAudioInputSelection(string selectedDeviceType)
        {
            return audioManager.TryChangeAudioInput(selectedDeviceType);
        }

        /// <summary>
        /// Combines the selected input with the available inputs, copying them into a new list for
        /// the State.
        /// </summary>
        protected override IObservable<ScrollListSelectionExtensions.State> AudioState => 
            Observable.CombineLatest(
            iosAudioManager.IOSetup.Input, 
            iosAudioManager.IOSetup.AvailableInputs, 
            (selectedInput, availableInputs) => new ScrollListSelectionExtensions.State(
                selectedInput, new List<string>(availableInputs)));
        #endregion

    }

    private class AudioInputChannelState : IListState
    {
        #region Private Fields
        private readonly AudioEngine audioEngine;
        #endregion

        #region Constructors

        public AudioInputChannelState(AudioEngine audioEngine)
        {
            this.audioEngine = audioEngine;
        }
        #endregion

        #region Protected Properties

        /// <summary>
        /// Raises OnInputChannelChanged immediately, then passes the chosen entry as the first
        /// argument of the engine's Start, the same slot AudioDriverState fills by name as
        /// inputName.
        /// </summary>
        public IObservable<Unit> ApplySelection(string selectedDeviceType)
        {
            AudioSetup.OnInputChannelChanged();
            return audioEngine.Start(selectedDeviceType);
        }
        
        /// <summary>
        /// Shown when more than one channel is available or none is selected.
        /// </summary>
        public IObservable<bool> Active => State.Select(state => state.Options.Count > 1 || state.SelectedItem == null);

        /// <summary>
        /// The selected item is the running state's first selected channel for the current device,
        /// and the options are that device's inputs.
        /// </summary>
        public IObservable<ScrollListSelectionExtensions.State> State => 
            audioEngine.InputState.CombineLatest(audioEngine.SelectedDevices,
            (runningDevice, selectedDevice) => new ScrollListSelectionExtensions.State(
                runningDevice.FirstSelectedInputChannelName(selectedDevice),
                selectedDevice.Inputs));
        #endregion
    }

    private class MidiSensitivityState : IListState
    {
        #region Private Fields
        private readonly MidiAvailability midiStatus;
        private readonly List<string> OPTION_NAMES_LIST;
        #endregion

        #region Constructors

        public MidiSensitivityState(MidiAvailability midiStatus) {
            this.midiStatus = midiStatus;
            // Option names are the sensitivity keys as strings, captured once when the state is
            // constructed.
            OPTION_NAMES_LIST = PrivarenSettings.midiSensitivities.Keys
                .Select(key => key.ToString())
                .ToList();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// The setting is written only when the returned observable is subscribed, because the Do
        /// runs on emission.
        /// </summary>
        public IObservable<Unit> ApplySelection(string selectedOption)
        {
            return Observable.Return(Unit.Default).Do(_ => 
            {
                PrivarenSettings.SetMidiSensitivity(selectedOption);
            });
        }

        /// <summary>
        /// The sensitivity list is visible only while MIDI is enabled.
        /// </summary>
        public IObservable<bool> Active => midiStatus.MidiEnabled;
        /// <summary>
        /// Reads the current sensitivity when the property is read and emits it once, so later
        /// changes made elsewhere are not reflected.
        /// </summary>
        public IObservable<ScrollListSelectionExtensions.State> State => 
            Observable.Return(new ScrollListSelectionExtensions.State(PrivarenSettings.GetMidiSensitivity(), OPTION_NAMES_LIST));
        #endregion
    }
    #endregion
}
