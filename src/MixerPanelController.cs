/*
 * Drives a mixer panel UI from gameplay, mini-game, finger-calibration, feedback and audio-device
 * events. Awake subscribes to static events and OnDestroy removes them. Initialize runs on each
 * exercise data load or Chord_Play mini-game entry, choosing piano or guitar setup, panel scale
 * and position. In guitar mode, the platform, the input ports and Android round-trip latency
 * decide whether the volume panel and effects are on; in piano mode, any MIDI event turns synth
 * control on. Update suspends effects while the audio setup page or tuning popup is open, restores
 * them afterwards, and enables mini-game listeners that were deferred on entry.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages the interaction between the PlatformAudioManager and the MixerPanelUI
/// </summary>
public class MixerPanelController : MonoBehaviour {
	public MixerPanelUI MixerPanelUI;
	/// <summary>
	/// Set by Update when it switched effects off because a setup or tuning page opened, so it
	/// knows to restore them once the page closes.
	/// </summary>
	private bool guitarEffectsEnabledPreviously;
	/// <summary>
	/// Mirrors the last value passed to EnableGuitarEffects, so Update switches effects off only if
	/// they were on.
	/// </summary>
	private bool guitarEffectsEnabled;
	/// <summary>
	/// Computed only in UpdateEffectsState: it is false on mobile when there is no wired or USB
	/// input, and true otherwise.
	/// </summary>
	private bool guitarVolumeControlPanelEnabled;
	/// <summary>
	/// Set only in CheckMidiInputFeederStatus, so HandleMidiEvent is added to the feeder at most
	/// once.
	/// </summary>
	private bool midiInputFeederEnabled;
	private bool paused;
	/// <summary>
	/// Set true at the end of every HandleOnPlayStatusChanged call and cleared by
	/// DisableMixerPanel, so outside mini-games the first status change after a reset only arms
	/// this flag.
	/// </summary>
	private bool gameplayHasStarted;
	private bool guitarTypeInstrument;
	private bool noFeedbackToUser;
	private bool inMiniGame;
	private bool wasShowingTuningInformationPopUp;
	/// <summary>
	/// These two flags stop repeated Initialize calls from adding the device-change handlers again.
	/// </summary>
	private bool mobileAudioSetupChangeListenersEnabled;
	private bool desktopAudioSetupChangeListenersEnabled;
	/// <summary>
	/// Assigned only on Android; when true, UpdateEffectsState keeps effects off even though the
	/// panel is enabled.
	/// </summary>
	private bool highDeviceLatency;
	/// <summary>
	/// Mini-game listeners are subscribed on the next Update rather than inside the enter handler.
	/// </summary>
	private bool miniGameListenersShouldBeEnabled;

	/// <summary>
	/// The main, mini-game and no-feedback positions are chosen in Initialize and
	/// HandleNoFeedbackToUser and passed to SetPanelObjectPositions.
	/// </summary>
	private Vector3 mainPosition = new Vector3(-260.0f, 0.0f, 0.0f);
	private Vector3 miniGamePosition = new Vector3(-75.0f, 190f, -190.0f); //offset for the mini-games. Very specific;
	private Vector3 noFeedbackToUserPosition = new Vector3(-290.0f, 0.0f, 0.0f);
	private MiniGame.Name miniGameType;

	/// <summary>
	/// Compared with RoundTripLatency.TotalMilliseconds; for example, 120 ms exceeds it and marks
	/// the device as high latency.
	/// </summary>
	private const float RoundTripDelayThreshold = 100f;
	private bool synthVolumeControlEnabled;

	/// <summary>
	/// Reads false during onboarding whatever the field holds; AnalyticsSongStateChange reads the
	/// field directly, so onboarding does not change what it reports.
	/// </summary>
	private bool SynthVolumeControlEnabled {
		get { return OnboardingManager.InOnboardingMode ? false : synthVolumeControlEnabled; }
		set { synthVolumeControlEnabled = value; }
	}

	/// <summary>
	/// Every subscription here is matched by a removal in OnDestroy, so the static events stop
	/// referring to this component once it is destroyed.
	/// </summary>
	private void Awake () {
		FeedbackDetection.FeedbackDetected += OnFeedbackDetected;
		MainGameplayController.OnPlayStatusChanged += HandleOnPlayStatusChanged;
		MainGameplayController.OnSongEnded += HandleOnSongEnded;
		MainGameplayController.OnSongStopped += HandleOnSongStopped;
		MainGameplayController.OnPracticeModeEnabled += HandlePracticeModeEnabled;
		MainGameplayController.OnExerciseDataLoaded += HandleOnSongDataLoaded;
		MainGameplayController.OnPracticeModeControlsAreOffset += OnPracticeModeControlsAreOffset;
		MiniGameMain.OnEnter_MiniGame += HandleOnMiniGameEnter;
		MiniGameEndMenu.OnRestart_Pressed += HandleOnMiniGameRestart;
		AdLessonController.OnNoUserFeedbackChanged += HandleNoFeedbackToUser;
		PianoFingerSetupCalibration.OnPianoFingerCalibrationStopped += HandleOnFingerCalibrationStopped;
		PianoFingerSetupCalibration.OnPianoFingerCalibrationStarted += HandleOnFingerCalibrationStarted;
		GameplayStatusNotifierUI.DisplayMixer += OnDisplayMixerRequested;
	}

	/// <summary>
	/// DisableMixerPanel runs first, while MixerPanelUI is still used to reset playback state,
	/// effects and visibility.
	/// </summary>
	private void OnDestroy () {
		DisableMixerPanel();
		FeedbackDetection.FeedbackDetected -= OnFeedbackDetected;
		MainGameplayController.OnPlayStatusChanged -= HandleOnPlayStatusChanged;
		MainGameplayController.OnSongEnded -= HandleOnSongEnded;
		MainGameplayController.OnSongStopped -= HandleOnSongStopped;
		MainGameplayController.OnPracticeModeEnabled -= HandlePracticeModeEnabled;
		MainGameplayController.OnExerciseDataLoaded -= HandleOnSongDataLoaded;
		MainGameplayController.OnPracticeModeControlsAreOffset -= OnPracticeModeControlsAreOffset;
		MiniGameMain.OnEnter_MiniGame -= HandleOnMiniGameEnter;
		MiniGameEndMenu.OnRestart_Pressed -= HandleOnMiniGameRestart;
		AdLessonController.OnNoUserFeedbackChanged -= HandleNoFeedbackToUser;
		PianoFingerSetupCalibration.OnPianoFingerCalibrationStopped -= HandleOnFingerCalibrationStopped;
		PianoFingerSetupCalibration.OnPianoFingerCalibrationStarted -= HandleOnFingerCalibrationStarted;
		GameplayStatusNotifierUI.DisplayMixer -= OnDisplayMixerRequested;
		// Removed unconditionally; removing a handler that was never added leaves a C# event
		// unchanged.
		DisableMiniGameEventListeners();
		if (MidiInputFeeder.Instance != null) {
			MidiInputFeeder.Instance.NewMidiEvent -= HandleMidiEvent;
		}

		PlatformAudioManager audioManager = PlatformAudioManager.Instance;
		// Takes the mobile or desktop branch by the same PlatformAudioManager.Instance test used
		// when subscribing.
		if (audioManager != null) { // android & ios
			audioManager.OutputsChanged -= OnMobileAudioSetupChanged<List<PlatformAudioManager.OutputPortType>>;
			audioManager.InputsChanged -= OnMobileAudioSetupChanged<List<PlatformAudioManager.InputPortType>>;
		} else { // mac & windows
			AudioSetup.OutputDeviceChanged -= OnDesktopAudioSetupChanged;
			AudioSetup.OnInputDeviceChanged -= OnDesktopAudioSetupChanged;
		}
	}

	/// <summary>
	/// The pause-menu exit and the three end-screen events all lead to HandleOnMiniGameExit, which
	/// removes this whole set again.
	/// </summary>
	private void EnableMiniGameEventListeners () {
		MiniGameMain.OnShow_PauseMenu += HandleOnMiniGamePause;
		MiniGamePauseMenu.OnResume_Pressed += HandleOnMiniGameResume;
		MiniGamePauseMenu.OnRestart_Pressed += HideMixerPanelUI;
		MiniGamePauseMenu.OnExit_Pressed += HandleOnMiniGameExit;
		MainGameplayController.OnTunerOpen_MiniGame += HandleOnMiniGameEnterTuner;
		MainGameplayController.OnTunerClose_MiniGame += HandleOnMiniGameExitTuner;
		MiniGameGeneralLogic.OnShowEndScreen += HandleOnMiniGameExit;
		MiniGameLickLogic.OnShowEndScreen += HandleOnMiniGameExit;
		BendMinigame.OnShowEndScreen += HandleOnMiniGameExit;
	}

	private void DisableMiniGameEventListeners () {
		MiniGameMain.OnShow_PauseMenu -= HandleOnMiniGamePause;
		MiniGamePauseMenu.OnResume_Pressed -= HandleOnMiniGameResume;
		MiniGamePauseMenu.OnRestart_Pressed -= HideMixerPanelUI;
		MiniGamePauseMenu.OnExit_Pressed -= HandleOnMiniGameExit;
		MainGameplayController.OnTunerOpen_MiniGame -= HandleOnMiniGameEnterTuner;
		MainGameplayController.OnTunerClose_MiniGame -= HandleOnMiniGameExitTuner;
		MiniGameGeneralLogic.OnShowEndScreen -= HandleOnMiniGameExit;
		MiniGameLickLogic.OnShowEndScreen -= HandleOnMiniGameExit;
		BendMinigame.OnShowEndScreen -= HandleOnMiniGameExit;
	}

	private void Update () {
		//If we are showing the audio setup or the tuning information popup, we want to disable the guitar effects if there are not.
		//Except for the case where we are showing the tuning information popup before starting to play a song.
		//In this case, we want to be able to hear the tuning beeps while we are playing the exercise
		if (MenuPage<AudioSetupMenuPage>.Instance != null
			|| MenuPage<TuningInformationPopup>.Instance != null) {
			// Acts only while effects are on, so it runs once per page opening and records whether
			// the tuning popup caused it.
			if (guitarEffectsEnabled) {
				wasShowingTuningInformationPopUp = MenuPage<TuningInformationPopup>.Instance != null;

				guitarEffectsEnabledPreviously = true;
				EnableGuitarEffects(false);
			}
		} else if (guitarEffectsEnabledPreviously) {
			// If the tuning popup caused the pause, restoring waits until gameplay reports
			// playing; otherwise it happens on the first frame after the page closes.
			if (wasShowingTuningInformationPopUp && MainGameplayController.Instance.IsPlaying()
				|| !wasShowingTuningInformationPopUp) {
				// On desktop, where no PlatformAudioManager exists, effects are always restored;
				// on mobile, only with wired or USB input.
				bool userHasExternalInput = (PlatformAudioManager.Instance != null && UserMobileDeviceHasExternalInput()
					|| PlatformAudioManager.Instance == null);

				EnableGuitarEffects(userHasExternalInput);
				guitarEffectsEnabledPreviously = false;
				wasShowingTuningInformationPopUp = false;
			}
		}

		if (miniGameListenersShouldBeEnabled) {
			EnableMiniGameEventListeners();
			miniGameListenersShouldBeEnabled = false;
		}
	}

	private void Initialize () {
		// The UI is activated first because HideMixerPanelUI returns early while it is inactive.
		MixerPanelUI.gameObject.SetActive(true);
		SetPanelScaleAccordingToAspectRatio();
		noFeedbackToUser = AdLessonController.Instance.NoFeedbackToUser;
		bool isPiano = ProfileManager.CurrentInstrument == Instrument.Piano;

		if (isPiano) {
			InitializePianoMode();
		} else {
			InitializeGuitarMode();
		}

		// Priority is no-feedback position, then mini-game position, then the main position.
		if (noFeedbackToUser) {
			HandleNoFeedbackToUser(true);
		} else if (inMiniGame) {
			MixerPanelUI.SetPanelObjectPositions(miniGamePosition);
		} else {
			MixerPanelUI.SetPanelObjectPositions(mainPosition);
		}

		AnalyticsSongStateChange(State.Start);
	}

	private void SetPanelScaleAccordingToAspectRatio () {
		// A 1920x1080 screen gives 1.78 and scale 0.94; a 1024x768 screen gives 1.33 and scale
		// 0.75.
		float panelScale = (float) Screen.width / (float) Screen.height < 1.5f ? 0.75f : 0.94f;
		MixerPanelUI.transform.SetScale(panelScale);
		MixerPanelUI.transform.SetOrientationScale(panelScale);
	}

	private void InitializePianoMode () {
		guitarTypeInstrument = false;
		MixerPanelUI.InitPianoMode();
		// Subscribes to MIDI input, whose first event enables synth volume control.
		CheckMidiInputFeederStatus();
		MixerPanelUI.ShowCalibrationButton(false);
	}

	private void InitializeGuitarMode () {
		guitarTypeInstrument = true;
		MixerPanelUI.InitGuitarMode();
		if (PlatformDefines.Android) {
			// Stores the latency result both here and on the UI in one assignment.
			highDeviceLatency = MixerPanelUI.AndroidDeviceHasHighLatency = LatencyManager.RoundTripLatency.TotalMilliseconds > RoundTripDelayThreshold;
		}

		SubscribeDeviceSetupChangeEventListeners();
		// Decides panel visibility and effects from the current input ports right after the
		// device-change listeners are added.
		UpdateEffectsState();
		MixerPanelUI.ShowCalibrationButton(true);
	}

	/// <summary>
	/// Subscribes event listeners associated to mobile devices and desktop reactions
	/// </summary>
	private void SubscribeDeviceSetupChangeEventListeners () {
		PlatformAudioManager audioManager = PlatformAudioManager.Instance;
		if (audioManager != null && !mobileAudioSetupChangeListenersEnabled) { // android & ios
			audioManager.OutputsChanged += OnMobileAudioSetupChanged<List<PlatformAudioManager.OutputPortType>>;
			audioManager.InputsChanged += OnMobileAudioSetupChanged<List<PlatformAudioManager.InputPortType>>;
			mobileAudioSetupChangeListenersEnabled = true;
		} else if (audioManager == null && !desktopAudioSetupChangeListenersEnabled) { // mac & windows
			AudioSetup.OnInputDeviceChanged += OnDesktopAudioSetupChanged;
			AudioSetup.OutputDeviceChanged += OnDesktopAudioSetupChanged;
			desktopAudioSetupChangeListenersEnabled = true;
		}
	}

	/// <summary>
	/// Unsubscribes event listeners to device setup changes for mobile devices
	/// </summary>
	private void UnSubscribeMobileDeviceSetupChangeEventListeners () {
		PlatformAudioManager audioManager = PlatformAudioManager.Instance;
		if (audioManager != null) { // android & ios
			audioManager.OutputsChanged -= OnMobileAudioSetupChanged<List<PlatformAudioManager.OutputPortType>>;
			audioManager.InputsChanged -= OnMobileAudioSetupChanged<List<PlatformAudioManager.InputPortType>>;
			mobileAudioSetupChangeListenersEnabled = false;
		}
	}

	/// <summary>
	/// Checks the necessity to subscribe to external MIDI events
	/// </summary>
	private void CheckMidiInputFeederStatus () {
		// If no feeder instance exists, MIDI cannot enable synth control during this session.
		if (midiInputFeederEnabled == false && MidiInputFeeder.Instance != null) {
			MidiInputFeeder.Instance.NewMidiEvent += HandleMidiEvent;
			midiInputFeederEnabled = true;
		}
	}

	/// <summary>
	/// Resets session flags, sets the UI to Idle, switches effects off and hides the panel; mobile
	/// listeners are removed so the next Initialize adds them again.
	/// </summary>
	private void DisableMixerPanel () {
		gameplayHasStarted = false;
		inMiniGame = false;
		MixerPanelUI.PlaybackState = PlaybackState.Idle;

		EnableGuitarEffects(false);
		HideMixerPanelUI();

		if (mobileAudioSetupChangeListenersEnabled) {
			UnSubscribeMobileDeviceSetupChangeEventListeners();
		}
	}

	private void EnableGuitarEffects (bool shouldEnable) {
		guitarEffectsEnabled = shouldEnable;
		MixerPanelUI.EnableGuitarEffects(shouldEnable, false);
	}

	private void HandleMidiEvent (NativeMidiEvent nativeMidiEvent) {
		// This only sets the flag; the synth button appears later through ShowMixerPanelUI or when
		// finger calibration stops.
		SynthVolumeControlEnabled = true;
	}

	private void HandleOnFingerCalibrationStopped () {
		// Reads the property, so the button stays hidden during onboarding.
		MixerPanelUI.ShowSynthVolumeMixerButton(SynthVolumeControlEnabled);
	}

	private void HandleOnFingerCalibrationStarted () {
		MixerPanelUI.ShowSynthVolumeMixerButton(false);
	}

	private void OnDisplayMixerRequested () {
		MixerPanelUI.ShowPanel();
	}

	private void HandleNoFeedbackToUser (bool value) {
		// Only true repositions the panel; false leaves it where it is.
		if (value) {
			MixerPanelUI.SetPanelObjectPositions(noFeedbackToUserPosition);
		}
	}

	private bool UserMobileDeviceHasExternalInput () {
		PlatformAudioManager audioManager = PlatformAudioManager.Instance;
		// Returns false if the manager or either port list is null; otherwise it returns true as
		// soon as one input is Wired or USB.
		if (audioManager == null || audioManager.Inputs == null || audioManager.Outputs == null)
			return false;

		foreach (PlatformAudioManager.InputPortType inputPort in audioManager.Inputs) {
			if (inputPort == PlatformAudioManager.InputPortType.Wired
				|| inputPort == PlatformAudioManager.InputPortType.USB) {
				return true;
			}
		}

		return false;
	}

	private void ShowMixerPanelUI (bool initial = true) {
		// The toggle button is shown only when synth or guitar volume control is available;
		// OnPracticeModeControlsAreOffset passes false for initial.
		if (SynthVolumeControlEnabled || guitarVolumeControlPanelEnabled) {
			MixerPanelUI.ShowMixerPanelToggleButton(initial);
		}
	}

	private void HideMixerPanelUI () {
		// Guards calls made before Initialize, such as OnDestroy or a tuner event, while the panel
		// object is inactive.
		if (!MixerPanelUI.isActiveAndEnabled)
			return;
		MixerPanelUI.HidePanel();
		MixerPanelUI.DisableMixerPanelToggleButton();
	}

	/// <summary>
	/// Generic, so one method serves both the output-list and input-list events; the list is
	/// ignored and state is recomputed from PlatformAudioManager.
	/// </summary>
	private void OnMobileAudioSetupChanged<DeviceList> (DeviceList devices) {
		UpdateEffectsState();
	}

	private void OnDesktopAudioSetupChanged () {
		// Desktop device changes mute the mixer instead of recomputing effects state.
		MixerPanelUI.Mute();
	}

	private void OnFeedbackDetected () {
		MixerPanelUI.ColorizeControls(Colors.Red);
		MixerPanelUI.Mute();
		MixerAnalytics.FeedbackDetected();
	}

	private void UpdateEffectsState () {
		// Piano mode has no guitar panel or effects to update.
		if (guitarTypeInstrument == false) {
			return;
		}

		// For example, a phone with only its built-in mic gives false, so the panel is hidden and
		// effects turn off; on desktop this is always true.
		guitarVolumeControlPanelEnabled = (PlatformDefines.Mobile && !UserMobileDeviceHasExternalInput()) ? false : true;

		if (guitarVolumeControlPanelEnabled) {
			// Shows the panel here only while paused after gameplay started with the tuning popup
			// open; other visibility changes come from the other handlers.
			if (paused == true && gameplayHasStarted == true && MenuPage<TuningInformationPopup>.Instance != null) {
				ShowMixerPanelUI();
			}
		} else {
			HideMixerPanelUI();
		}

		// On a high-latency Android device the panel can stay available while effects remain off.
		bool success = guitarVolumeControlPanelEnabled && !highDeviceLatency;
		EnableGuitarEffects(success);
	}

	private void HandleOnSongStopped () {
		AnalyticsSongStateChange(State.Stop);
		// A stop inside a mini-game leaves the panel active; HandleOnMiniGameExit disables it
		// instead.
		if (inMiniGame == false) {
			DisableMixerPanel();
		}
	}

	private void HandleOnSongEnded () {
		AnalyticsSongStateChange(State.Stop);
		DisableMixerPanel();
	}

	private void AnalyticsSongStateChange (State aState) {
		// Piano needs both the synth field and EffectsAudible, guitar only EffectsAudible; because
		// of the early return, analytics always receives true.
		bool audible = (ProfileManager.CurrentInstrument == Instrument.Piano) ? (synthVolumeControlEnabled && MixerPanelUI.EffectsAudible) : MixerPanelUI.EffectsAudible;
		if (!audible) return; // No need to report disabled sound FX/Synth. at song start or stop.

		switch (aState) {
		case State.Start:
			MixerAnalytics.SongStarted(MixerPanelUI.GetCurrentPresetEnumString(), audible);
			break;
		case State.Stop:
			MixerAnalytics.SongStopped(MixerPanelUI.GetCurrentPresetEnumString(), audible);
			break;
		}
	}

	/// <summary>
	/// Handles the on mini game enter
	/// </summary>
	/// <param name="miniGameName">Mini game name.</param>
	private void HandleOnMiniGameEnter (MiniGame.Name miniGameName) {
		inMiniGame = true;
		miniGameListenersShouldBeEnabled = true;
		miniGameType = miniGameName;
		// Only Chord_Play sets up the panel; other mini-games just record state and defer
		// listeners.
		if (miniGameType == MiniGame.Name.Chord_Play) {
			Initialize();
		}
	}

	private void HandleOnMiniGameRestart () {
		// Replays entry with the stored type, so a Chord_Play restart initializes the panel again.
		HandleOnMiniGameEnter(miniGameType);
	}

	private void HandleOnMiniGamePause () {
		// Mini-game pause and resume reuse the play-status handler, and inMiniGame lets them pass
		// its guard.
		HandleOnPlayStatusChanged(PlaybackState.Paused);
	}

	private void HandleOnMiniGameResume () {
		HandleOnPlayStatusChanged(PlaybackState.Playing);
	}

	private void HandleOnMiniGameEnterTuner () {
		HideMixerPanelUI();
	}

	private void HandleOnMiniGameExitTuner () {
		ShowMixerPanelUI();
	}

	private void HandleOnMiniGameExit () {
		DisableMiniGameEventListeners();
		DisableMixerPanel();
	}

	private void HandlePracticeModeEnabled (bool practiceModeOn) {
		if (practiceModeOn) {
			// Practice mode moves the visible panel position from 115 to 155.
			MixerPanelUI.SetPanelVisiblePosition(155f);
		} else {
			MixerPanelUI.SetPanelVisiblePosition(115f);
		}
	}

	private void OnPracticeModeControlsAreOffset (bool areOffset) {
		if (areOffset) {
			HideMixerPanelUI();
		} else
			ShowMixerPanelUI(false);
	}

	private void HandleOnSongDataLoaded (Song chartData, TimingData timingData) {
		// Every exercise data load reruns the full setup, including analytics for the start.
		Initialize();
	}

	private void HandleOnPlayStatusChanged (PlaybackState playStatus) {
		// After DisableMixerPanel outside a mini-game, the first call only sets gameplayHasStarted
		// and leaves paused and the UI unchanged.
		if (gameplayHasStarted || inMiniGame) {
			paused = playStatus == PlaybackState.Paused;

			if (SynthVolumeControlEnabled || guitarVolumeControlPanelEnabled) {
				if (MenuPage<TuningInformationPopup>.Instance == null)     // This is to avoid the popup overrule the mixer status. 
					MixerPanelUI.OnPlayStatusChanged(playStatus);
			}

			// Keyboard in-game settings alignment
			if (!guitarVolumeControlPanelEnabled && playStatus == PlaybackState.Playing) {
				// When the guitar panel is disabled, as in piano mode or without external input,
				// the Playing status is still forwarded to the UI.
				MixerPanelUI.OnPlayStatusChanged(playStatus);
			}
		}
		gameplayHasStarted = true;
	}

	/// <summary>
	/// Selects which analytics call AnalyticsSongStateChange makes.
	/// </summary>
	enum State { Start, Stop }
}
