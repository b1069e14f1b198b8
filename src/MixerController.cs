/*
 * Drives a MixerConfiguration from the game's lifecycle, using the behaviour's enabled flag as the
 * mixer's on/off switch. Awake turns it off, playback reaching Playing or a chord minigame turns
 * it on, and song end, song stop, ReachedEnd or a minigame exit turn it off again. OnEnable
 * subscribes to song events, initializes the configuration for the current instrument and reports
 * start analytics. OnDisable clears those subscriptions and switches effects off. While enabled,
 * Update suspends effects whenever the audio setup page or the tuning popup is shown, and restores
 * them afterwards. Device changes re-evaluate whether effects may run, and detected feedback mutes
 * the mixer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;

public class MixerController : SingletonBehaviour<MixerController>
{
    /// <summary>
    /// In milliseconds. An Android round trip above this keeps input effects off.
    /// </summary>
    private const float RoundTripDelayThreshold = 100f;

    /// <summary>
    /// Set when Update suspended effects for a setup or tuning page, so Update knows to restore
    /// them once the page closes.
    /// </summary>
    private bool guitarEffectsEnabledPreviously;
    private bool isAudioEffectsEnabled;
    private bool volumeControlPanelEnabled;
    private bool isAnalogInputInstrument;
    private bool wasShowingTuningInformationPopUp;
    private bool highDeviceLatency;
    private bool synthVolumeControlEnabled;
    private ProfileManager profileManager;
    private InstrumentMixerAnalytics instrumentMixerAnalytics;
    private MainGameplayEvents mainGameplayEvents;
    /// <summary>
    /// Cleared in OnDisable and filled again in each OnEnable, so song subscriptions never stack.
    /// </summary>
    private UniRx.CompositeDisposable subscriptions = new UniRx.CompositeDisposable();

    public MixerConfiguration Configuration { get; private set; }

    /// <summary>
    /// Zenject method injection. Configuration exists only after this has run, which is why
    /// OnEnable and OnDisable test it for null.
    /// </summary>
    [Inject]
    public void Initialize(
        PlayerSynthProxy playerSynthProxy,
        FeedbackDetector feedbackDetector,
        ProfileManager profileManager,
        MainGameplayEvents mainGameplayEvents,
        InstrumentMixerAnalytics mixerAnalytics)
    {
        Configuration = new MixerConfiguration(playerSynthProxy, feedbackDetector, profileManager);
        this.profileManager = profileManager;

        this.mainGameplayEvents = mainGameplayEvents;

        // Feedback mutes the configuration, which zeroes volume and gain, saves, and disables
        // effects, and it is then reported to analytics.
        feedbackDetector.FeedbackDetected
            .WhileEnabled(this)
            .Subscribe(_ => OnFeedbackDetected())
            .AddTo(this);

        instrumentMixerAnalytics = mixerAnalytics;
    }

    public bool IsFxVolumeControlPanelEnabled
    {
        // Uses this behaviour's enabled flag, not Configuration.IsMixerEnabled.
        get { return enabled && (!PlatformDefines.Mobile || MobileDeviceHasExternalInput()); }
    }

    private void Awake()
    {
        RegisterSingleton();

        // This subscription is made in Awake rather than OnEnable, so it outlives disabling and
        // can switch the mixer back on when playback starts.
        MainGameplayEvents.PlayStatusChanged
            .Subscribe(ActivateWithPlayback)
            .AddTo(this);

        MiniGameMain.OnEnter_MiniGame += HandleOnMiniGameEnter;
        MiniGameEndMenu.OnRestart_Pressed += HandleOnMiniGameEnter;

        // The mixer stays off until playback starts or a chord minigame is entered.
        enabled = false;
    }

    private void OnDestroy()
    {
        MiniGameMain.OnEnter_MiniGame -= HandleOnMiniGameEnter;
        MiniGameEndMenu.OnRestart_Pressed -= HandleOnMiniGameEnter;
    }

    private void OnDisable()
    {
        // Clear rather than Dispose keeps the CompositeDisposable usable for the next OnEnable.
        subscriptions.Clear();

        if (Configuration != null)
        {
            EnableAudioEffects(false);
            Configuration.IsMixerEnabled = false;
        }

        GameplayStatusNotifierUI.DisplayMixer -= OnDisplayMixerRequested;

        DisableMiniGameEventListeners();
    }

    private void ActivateWithPlayback(PlaybackState playbackState)
    {
        // States other than Playing and ReachedEnd leave the mixer as it is.
        if (playbackState == PlaybackState.Playing)
        {
            enabled = true;
        }
        else if (playbackState == PlaybackState.ReachedEnd)
        {
            enabled = false;
        }
    }

    private void HandleOnMiniGameEnter()
    {
        HandleOnMiniGameEnter(MiniGameMain.gameType);
    }

    private void HandleOnMiniGameEnter(MiniGame.Content minigameType)
    {
        // Only the Chord_Play minigame turns the mixer on. Other minigame types leave it as it is.
        if (minigameType == MiniGame.Content.Chord_Play)
        {
            enabled = true; 
        }
    }

    private void EnableMiniGameEventListeners()
    {
        // These are added on every enable and removed on every disable, and the pairing keeps
        // handlers from piling up.
        PauseMenuPage.OnExit_Pressed += HandleOnMiniGameExit;
        MiniGameGeneralLogic.OnShowEndScreen += HandleOnMiniGameExit;
        BendMinigame.OnShowEndScreen += HandleOnMiniGameExit;
    }

    private void DisableMiniGameEventListeners()
    {
        PauseMenuPage.OnExit_Pressed -= HandleOnMiniGameExit;
        MiniGameGeneralLogic.OnShowEndScreen -= HandleOnMiniGameExit;
        BendMinigame.OnShowEndScreen -= HandleOnMiniGameExit;
    }

    private void OnEnable()
    {
        // Stop analytics is sent before disabling, because disabling runs OnDisable, which
        // switches effects off.
        mainGameplayEvents.SongEnded.Subscribe(_ =>
        {
            AnalyticsSongStateChange(SongState.Stop);
            enabled = false;
        }).AddTo(subscriptions);

        mainGameplayEvents.SongStopped.Subscribe(_ => OnSongStopped()).AddTo(subscriptions);

        GameplayStatusNotifierUI.DisplayMixer += OnDisplayMixerRequested;
        // The configuration is initialized before IsMixerEnabled becomes true.
        Initialize();
        EnableMiniGameEventListeners();

        if (Configuration != null)
        {
            Configuration.IsMixerEnabled = true;
        }
    }

    private void Update()
    {
        // Effects are switched off only once per opening, because isAudioEffectsEnabled is false
        // after the first pass.
        if (MenuPage<AudioSetupMenuPage>.Instance != null || MenuPage<TuningInformationPopup>.Instance != null)
        {
            if (isAudioEffectsEnabled)
            {
                wasShowingTuningInformationPopUp = MenuPage<TuningInformationPopup>.Instance != null;
                guitarEffectsEnabledPreviously = true;
                EnableAudioEffects(false);
            }
        }
        else if (guitarEffectsEnabledPreviously)
        {
            // If the tuning popup caused the suspension, restoring waits until gameplay is playing
            // again. After the audio setup page, it restores on the first frame the page is gone.
            if (wasShowingTuningInformationPopUp && MainGameplayController.Instance.IsPlaying() ||
                !wasShowingTuningInformationPopUp)
            {
                // Without a platform audio manager, the device is treated as having headphones.
                bool audioInputDeviceIsHeadphone =
                    (PlatformAudioManager.Instance != null && MobileDeviceHasExternalInput()) ||
                    PlatformAudioManager.Instance == null;

                EnableAudioEffects(audioInputDeviceIsHeadphone);

                guitarEffectsEnabledPreviously = false;
                wasShowingTuningInformationPopUp = false;
            }
        }
    }

    private void Initialize()
    {
        if (PlatformDefines.Android)
        {
            // For example, a 120 ms round trip exceeds 100, so effects stay off on that device.
            highDeviceLatency = LatencyManager.RoundTripLatency.TotalMilliseconds > RoundTripDelayThreshold;
            Configuration.AndroidDeviceHasHighLatency = highDeviceLatency;
        }

        // Any instrument other than piano or voice takes the guitar path.
        if (ProfileManager.CurrentInstrument == Instrument.Piano)
        {
            InitializePianoMode();
        }
        else if (ProfileManager.CurrentInstrument == Instrument.Voice)
        {
            InitializeVoiceMode();
        }
        else
        {
            InitializeGuitarMode();
        }

        // Analytics run after initialization, so EffectsAudible reflects the volume that was just
        // loaded.
        AnalyticsSongStateChange(SongState.Start);
    }

    private void InitializePianoMode()
    {
        isAnalogInputInstrument = false;
        Configuration.InitializePiano();

        CheckMidiInputFeederStatus();
    }

    private void InitializeGuitarMode()
    {
        isAnalogInputInstrument = true;
        Configuration.InitializeGuitar();
        SubscribeDeviceSetupChangeEventListeners();
        UpdateEffectsState();
    }

    private void InitializeVoiceMode()
    {
        isAnalogInputInstrument = true;
        Configuration.InitializeVoice();
        SubscribeDeviceSetupChangeEventListeners();
        UpdateEffectsState();
    }

    private void SubscribeDeviceSetupChangeEventListeners()
    {
        PlatformAudioManager platformAudioManager = PlatformAudioManager.Instance;
        if (platformAudioManager != null)
        {
            // Either an input change or an output change re-evaluates effects. TakeUntilDisable
            // ends the subscription on disable, and the next enable creates a new one.
            Observable.FromEvent<List<PlatformAudioManager.InputPortType>>(
                    React => platformAudioManager.InputsChanged += React,
                    React => platformAudioManager.InputsChanged -= React)
                .AsUnitObservable()
                .Merge(Observable.FromEvent<List<PlatformAudioManager.OutputPortType>>(
                    React => platformAudioManager.OutputsChanged += React,
                    React => platformAudioManager.OutputsChanged -= React).AsUnitObservable())
                .TakeUntilDisable(this)
                .Subscribe(_ => { UpdateEffectsState(); });
        }
        else
        {
            // Without a platform audio manager, AudioSetup's device-change events are used
            // instead.
            Observable.FromEvent(
                    addHandler: React => AudioSetup.OnInputDeviceChanged += React,
                    removeHandler: React => AudioSetup.OnInputDeviceChanged -= React)
                .AsUnitObservable()
                .Merge(Observable.FromEvent(
                    addHandler: React => AudioSetup.OutputDeviceChanged += React,
                    removeHandler: React => AudioSetup.OutputDeviceChanged -= React))
                .TakeUntilDisable(this)
                .Subscribe(_ => { UpdateEffectsState(); });
        }
    }

    private void CheckMidiInputFeederStatus()
    {
        if (MidiInputFeeder.Instance != null)
        {
            // Any MIDI event marks the synth volume as user-controlled, which is what lets piano
            // songs be reported to analytics.
            MidiInputFeeder.Instance.MidiEvent.TakeUntilDisable(this).Subscribe(HandleMidiEvent);
        }
    }

    // Internal send to Configuration
    private void EnableAudioEffects(bool enable)
    {
        // Update reads this flag to decide whether a setup or tuning page needs effects suspended.
        isAudioEffectsEnabled = enable;

        Configuration.EnableAudioEffects(enable, false);
    }

    private void HandleMidiEvent(NativeMidiEvent midiEvent)
    {
        synthVolumeControlEnabled = true;
    }

    private void OnDisplayMixerRequested()
    {
        SimpleMenuPage<MixerMenuPage>.Show();
    }

    /// <summary>
    /// The input port types that count as an external input.
    /// </summary>
    private static readonly List<PlatformAudioManager.InputPortType> externalInputs =
        new List<PlatformAudioManager.InputPortType>(new[]
        {
            PlatformAudioManager.InputPortType.HeadsetMic,
            PlatformAudioManager.InputPortType.Headphone,
        });

    public static bool MobileDeviceHasExternalInput()
    {
        PlatformAudioManager platformAudioManager = PlatformAudioManager.Instance;
        // True when at least one current input port is a headset mic or headphone. Null inputs or
        // outputs give false.
        return platformAudioManager != null &&
               platformAudioManager.Inputs != null &&
               platformAudioManager.Outputs != null &&
               platformAudioManager.Inputs.Intersect(externalInputs).Count() > 0;
    }

    private void OnFeedbackDetected()
    {
        Configuration.Mute();
        instrumentMixerAnalytics.FeedbackLoopDetected();
    }

    private void UpdateEffectsState()
    {
        // Piano has no analog input, so device changes never touch effects for it.
        if (!isAnalogInputInstrument)
        {
            return;
        }

        volumeControlPanelEnabled = !PlatformDefines.Mobile || MobileDeviceHasExternalInput();

        // Effects run only with an external input on mobile and a round trip within the threshold.
        EnableAudioEffects(volumeControlPanelEnabled && !highDeviceLatency);
    }

    private void OnSongStopped()
    {
        // During minigame gameplay, a stopped song leaves the mixer enabled.
        if (MiniGameMain.GameplayGame)
        {
            return;
        }

        AnalyticsSongStateChange(SongState.Stop);
        enabled = false;
    }

    private void AnalyticsSongStateChange(SongState state)
    {
        // On synth songs we only analyze the effects if explicitly turned on
        bool customEffectsState = ProfileManager.CurrentInstrument == Instrument.Piano
            ? synthVolumeControlEnabled && Configuration.EffectsAudible
            : Configuration.EffectsAudible;

        // Nothing is reported when effects are inaudible, so the value sent below is always true.
        if (!customEffectsState)
        {
            return;
        }

        if (state == SongState.Start)
        {
            instrumentMixerAnalytics.SongStartedEffectsState(Configuration.GetCurrentPresetEnumString(), customEffectsState);
        }
        else if (state == SongState.Stop)
        {
            instrumentMixerAnalytics.SongEndedEffectsState(Configuration.GetCurrentPresetEnumString(), customEffectsState);
        }
    }

    private void HandleOnMiniGameExit()
    {
        enabled = false;
    }

    private enum SongState
    {
        Start,
        Stop,
    }
}
