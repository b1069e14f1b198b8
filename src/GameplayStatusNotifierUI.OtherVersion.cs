/*
 * Watches microphone input, tuning estimates, evaluator results and the device's audio setup
 * during gameplay and in the tuner, and raises one notification popup at a time. Awake reads the
 * device setup, subscribes to device changes and hooks ListenToSong to the song's evaluator.
 * Update then tracks whether the player has been heard, closes popups once they time out, and runs
 * either the tuner check or the gameplay checks. Each check sets the static lastNotification
 * before calling SetPopup, which picks the popup's colour and button from it. Reset clears the
 * per-session caps on each kind of notification.
 */
using System.Collections.Generic;
using Drasaren;
using Drasaren.WelEvaluator;
using LanleTor;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using System;

public class GameplayStatusNotifierUI : MonoBehaviour
{
	/// <summary>
	/// SetPopup uses these values to pick a colour and button label, and OnPopupButtonPress uses
	/// them to choose which menu to open; None and values with no case there get a gray popup with
	/// no button.
	/// </summary>
	public enum AudioNotification
	{
		None,
		NotInTune,
		NoMic,
		CannotHear,
		BacktrackTooLoud,
		ClippingSignal,
		BacktrackTooLoudByHardware,
		PlugInElectricGuitar,
		DeviceChange,
		MidiDeviceChange,
		AudioFeedback
	}

	public NewPopupInfo popupInfo;

	public PlayerAudioLevel playerAudioLevelRef;

	public Animation popupAnimations;

	public string playIconName;

	public string pauseIconName;

	public string restartIconName;

	/// <summary>
	/// Static, so it is shared by every instance; callers must assign it before SetPopup, because
	/// SetPopup and OnPopupButtonPress both read it.
	/// </summary>
	public static AudioNotification lastNotification;

	/// <summary>
	/// Update overwrites this every frame while a popup shows: 10 seconds for NoMic, CannotHear and
	/// ClippingSignal, and 5 seconds for the rest.
	/// </summary>
	private float popupVisibilityTimeSeconds = 5f;

	/// <summary>
	/// Realtime of the last ShowPopup; used for the auto-close timeout and for the 1-second grace
	/// period in CheckMicVolume.
	/// </summary>
	private float _lastTimePopupVisible;

	private float lastTimeOutOfTuneWarningGiven;

	/// <summary>
	/// These counters cap each warning between Resets: cannot-hear 2, clipping 1, backtrack too
	/// loud 3, hardware volume 3, plug-in guitar 3, detuning 1.
	/// </summary>
	private int gameCantHearYouNotificationsPlayedCount;

	private int backgroudMusicTooLoudNotificationsShownCount;

	private int micInputClippingNotificationsShownCount;

	private int backingTrackVolumeTooHighByHardwareNotificationsCount;

	private int plugInElectricGuitarNotificationsCount;

	private int detuningNotificationsCount;

	/// <summary>
	/// Incremented by every ShowPopup, so the first popup gets id 1 and each later one replaces the
	/// earlier popup's id.
	/// </summary>
	private int currentPopupId;

	/// <summary>
	/// Starts at -1 so it matches no popup until a cannot-hear popup has been shown.
	/// </summary>
	private int gameCantHearYouPopupId = -1;

	private bool tuningMode;

	private bool practiceMode;

	public int successfulEvents;

	/// <summary>
	/// Set in Update once the level meter's last real hearing time is later than timeAwake or
	/// timeAwakeTuner.
	/// </summary>
	private bool heardAnything;

	private bool tunerHeardAnything;

	public bool tunerNotified;

	public bool showingPopup;

	private float timeAwakeTuner;

	private float timeAwake;

	private bool midiNotePlayed;

	/// <summary>
	/// Holds only the current evaluator's subscriptions; ListenToSong clears it before adding and
	/// OnDestroy disposes it.
	/// </summary>
	private readonly CompositeDisposable evaluationSubscriptions = new CompositeDisposable();

	private Color popupRedColor = new Color(0.77254903f, 67f / 255f, 73f / 255f);
	private Color popupOrangeColor = new Color(0.8039216f, 0.40392157f, 0.3137255f);
	private Canvas canvas;
	private bool shouldAlertUserToUseHeadphones = false;
	/// <summary>
	/// Null means undetermined: no audio manager, an empty port list, or a first port of Unknown.
	/// The plug-in guitar warning needs both flags to be true.
	/// </summary>
	private bool? mobileUsingBuiltInMic = null;
	private bool? mobileUsingBuiltInOutput = null;

	public int SortingOrder
	{
		// canvas is only assigned in the setter, so the getter returns 0 until SortingOrder has
		// been set at least once.
		get { return canvas != null ? canvas.sortingOrder : 0; }
		set
		{
			canvas = gameObject.GetComponent<Canvas>();
			if (canvas != null)
			{
				canvas.sortingOrder = value;
			}
		}
	}

	private Color popupGrayColor = new Color(0.17254902f, 0.20392157f, 0.22745098f);

	public delegate void MixerManager();

	/// <summary>
	/// Starts with an empty delegate, so invoking it in OnPopupButtonPress works even with no
	/// subscribers.
	/// </summary>
	public static event MixerManager DisplayMixer = delegate { };

	/// <summary>
	/// The audio setup is read once here and read again by the three device handlers whenever the
	/// platform reports a change.
	/// </summary>
	private void Awake()
	{
		CheckMobileUserAudioSetup();

		var platformAudioManager = PlatformAudioManager.Instance;
		if (platformAudioManager != null)
		{
			platformAudioManager.OutputVolumeChanged += HandleOutputVolumeChanged;
			platformAudioManager.OutputsChanged += HandleOutputsChanged;
			platformAudioManager.InputsChanged += HandleInputsChanged;
		}

		ExerciseSong.DoWithSongAndEvaluatorWhenInitialized(ListenToSong);
	}

	/// <summary>
	/// Clearing first disposes the previous evaluator's subscriptions, so only the latest song
	/// feeds this class. Each successful evaluated event raises successfulEvents and tries to close
	/// the cannot-hear popup.
	/// </summary>
	public void ListenToSong(ExerciseSong song, WelEvaluator evaluator)
	{
		evaluationSubscriptions.Clear();

		evaluationSubscriptions.Add(evaluator.EventEvaluated.Subscribe(X =>
		                                                               {
			if (X.Success)
			{
				successfulEvents++;
				CloseCannotHearPopup();
			}
		}));

		evaluationSubscriptions.Add(evaluator.StringTuningEstimates.Subscribe(HandleTuningEstimates));
	}

	/// <summary>
	/// Only piano MIDI input counts; CheckMicVolume treats it as hearing the player.
	/// </summary>
	public void SetMidiEventReceived()
	{
		if (ProfileManager.CurrentInstrument == Instrument.Piano)
		{
			midiNotePlayed = true;
		}
	}

	private void OnDestroy()
	{
		evaluationSubscriptions.Dispose();

		var platformAudioManager = PlatformAudioManager.Instance;
		if (platformAudioManager != null)
		{
			platformAudioManager.OutputVolumeChanged -= HandleOutputVolumeChanged;
			platformAudioManager.OutputsChanged -= HandleOutputsChanged;
			platformAudioManager.InputsChanged -= HandleInputsChanged;
		}
	}

	/// <summary>
	/// Gets the current input/output devices used on mobile platforms. We will instruct the user to use headphones
	/// or decrease the backing track volume in some specific but common cases. Other cases are also handled but those
	/// don't seem to be a big problem and are likely better not notified to the user to avoid confusion.
	/// </summary>
	private void CheckMobileUserAudioSetup()
	{
		// An early return leaves the two port flags and shouldAlertUserToUseHeadphones as they
		// were.
		var audioManager = PlatformAudioManager.Instance;
		if (audioManager == null || audioManager.Inputs == null || audioManager.Outputs == null)
		{
			return;
		}

		var inputs = audioManager.Inputs;
		if (inputs.Count > 0 && inputs[0] != PlatformAudioManager.InputPortType.Unknown)
		{
			mobileUsingBuiltInMic = false;
			// The flag becomes true if any input port is the built-in mic, not just the first one.
			for (int i = 0; i < inputs.Count; i++)
			{
				Debug.Log($"Hardware input {i}: {inputs[i].ToString()}");
				if (inputs[i] == PlatformAudioManager.InputPortType.BuiltInMic)
				{
					mobileUsingBuiltInMic = true;
				}
			}
			Debug.Log(" -> mobileUsingBuiltInMic = " + mobileUsingBuiltInMic);
		}

		var outputs = audioManager.Outputs;
		if (outputs.Count > 0 && outputs[0] != PlatformAudioManager.OutputPortType.Unknown)
		{
			mobileUsingBuiltInOutput = false;
			for (int i = 0; i < outputs.Count; i++)
			{
				Debug.Log($"Hardware output {i}: {outputs[i].ToString()}");
				if (outputs[i] == PlatformAudioManager.OutputPortType.BuiltInSpeaker || outputs[i] == PlatformAudioManager.OutputPortType.Builtin_Receiver)
				{
					mobileUsingBuiltInOutput = true;
				}
			}
			Debug.Log(" -> mobileUsingBuiltInOutput = " + mobileUsingBuiltInOutput);
		}

		// A null or false mic flag turns the alert off.
		if (mobileUsingBuiltInMic != true)
		{
			shouldAlertUserToUseHeadphones = false;
			return;
		}

		// With the built-in mic and built-in output, a volume of 0.9 sets the alert and 0.8 clears
		// it.
		bool outputVolumeTooHigh = audioManager.OutputVolume >= 0.87;
		shouldAlertUserToUseHeadphones = mobileUsingBuiltInOutput == true && outputVolumeTooHigh;

		Debug.Log($"Mobile audio setup: using built-in output = {mobileUsingBuiltInOutput}, output volume too high {outputVolumeTooHigh}, volume = {audioManager.OutputVolume}. Should alert user to use headphones = {shouldAlertUserToUseHeadphones}");
	}

	public void OnSongRestarted()
	{
		if (IsCurrentlyShowingPopup())
		{
			ClosePopup();
		}

		Reset();
	}

	private void HandleOnSongEnded()
	{
		ClosePopup();
	}

	/// <summary>
	/// Hides the popup object directly, with no slide-up animation, and resets the session
	/// counters.
	/// </summary>
	private void OnEnable()
	{
		popupInfo.gameObject.SetActive(false);
		Reset();
	}

	/// <summary>
	/// Reset leaves showingPopup, currentPopupId, tuningMode, the mobile audio flags and
	/// lastTimeOutOfTuneWarningGiven untouched.
	/// </summary>
	private void Reset()
	{
		lastNotification = AudioNotification.None;
		tunerHeardAnything = false;
		heardAnything = false;
		midiNotePlayed = false;
		tunerNotified = false;
		gameCantHearYouNotificationsPlayedCount = 0;
		successfulEvents = 0;
		detuningNotificationsCount = 0;
		backgroudMusicTooLoudNotificationsShownCount = 0;
		micInputClippingNotificationsShownCount = 0;
		backingTrackVolumeTooHighByHardwareNotificationsCount = 0;
		plugInElectricGuitarNotificationsCount = 0;
		timeAwake = Time.realtimeSinceStartup;
	}

	public void UpdateBGColor()
	{
		BackgroundSceneCameraController BSCC = GameObject.FindObjectOfType<BackgroundSceneCameraController>();
		BSCC.multiplierColorChanger.UpdateColor();
	}

	private void Update()
	{
		if (playerAudioLevelRef.lastTimeReallyHeardSomething > timeAwake)
		{
			heardAnything = true;
		}

		if (tuningMode && playerAudioLevelRef.lastTimeReallyHeardSomething > timeAwakeTuner)
		{
			tunerHeardAnything = true;
		}

		if (IsCurrentlyShowingPopup())
		{
			switch (lastNotification)
			{
				case AudioNotification.NoMic:
				case AudioNotification.CannotHear:
				case AudioNotification.ClippingSignal:
					popupVisibilityTimeSeconds = 10f;
					break;

				default:
					popupVisibilityTimeSeconds = 5f;
					break;
			}

			// A CannotHear popup shown at t=100 closes after t=110, and only once the slide-down
			// animation has finished.
			if (Time.realtimeSinceStartup > _lastTimePopupVisible + popupVisibilityTimeSeconds && !popupAnimations.isPlaying)
			{
				// In tuning mode a CannotHear popup stays up until TunerMicVolume closes it after
				// hearing the player.
				if (!tuningMode || lastNotification != AudioNotification.CannotHear)
				{
					ClosePopup();
				}
			}
		}
		// The timeout handling above runs before these early returns, so popups still close when
		// there is no gameplay controller or song.
		if (MainGameplayController.Instance == null)
		{
			return;
		}
		if (AdLessonController.Instance.NoFeedbackToUser)
		{
			return;
		}
		ExerciseSong song = DSPManager.GetCurrentSong();
		if (song == null)
		{
			return;
		}
		if (tuningMode)
		{
			TunerMicVolume(song);
		}
		else
		{
			bool isPlaying = DSPManager.GetBackingProvider().PlaybackStatus == PlaybackState.Playback_State_Playing;
			// Tuning estimates are requested only while playback runs and ShouldCheckTuning allows
			// it; they reach HandleTuningEstimates through the subscription made in ListenToSong.
			song.GetWelEvaluator().UpdateStringTuningEstimates = isPlaying && ShouldCheckTuning(song);

			if (isPlaying)
			{
				CheckMicVolume(song);
			}
		}
	}

	/// <summary>
	/// Restarts the tuner's 20-second listening window and clears its hearing and notified flags.
	/// </summary>
	public void SetTuningMode(bool mode)
	{
		tuningMode = mode;
		tunerHeardAnything = false;
		tunerNotified = false;
		timeAwakeTuner = Time.realtimeSinceStartup;
		ClosePopup();
	}

	public void SetPracticeMode(bool mode)
	{
		practiceMode = mode;
	}

	public int ShowPopup(string text, Color color)
	{
		return ShowPopup(text, color, null);
	}

	/// <summary>
	/// Marks the popup as shown before it animates and returns the new id. Outside tuning and
	/// practice mode the background fades to gray; ClosePopup restores it outside tuning mode.
	/// </summary>
	public int ShowPopup(string text, Color color, string buttonText)
	{
		showingPopup = true;
		currentPopupId++;

		popupInfo.SetButton(buttonText);
		popupInfo.SetColor(color);
		popupInfo.SetLabel(text);
		_lastTimePopupVisible = Time.realtimeSinceStartup;
		popupInfo.gameObject.SetActive(true);

		popupAnimations.Play("NewNotificationSlideDown");

		if (!tuningMode && !practiceMode)
		{
			BackgroundSceneCameraController BSCC = GameObject.FindObjectOfType<BackgroundSceneCameraController>();

			if (BSCC != null)
			{
				BSCC.multiplierColorChanger.BeginFade(Color.gray);
			}
		}

		return currentPopupId;
	}

	/// <summary>
	/// Pauses gameplay if it is running, opens the menu matching lastNotification, and then closes
	/// the popup; the other notification kinds only close it.
	/// </summary>
	public void OnPopupButtonPress()
	{
		if (MainGameplayController.Instance.IsPlaying())
		{
			MainGameplayController.Instance.TogglePause();
		}

		switch (lastNotification)
		{
			case AudioNotification.NoMic:
			case AudioNotification.CannotHear:
				TroubleshootMenu<TroubleshootInputMenu>.Show();
				break;

			case AudioNotification.DeviceChange:
				SimpleMenuPage<AudioSetupMenuPage>.Show();
				break;

			case AudioNotification.ClippingSignal:
				TroubleshootMenu<TroubleshootClippingMenu>.Show();
				break;

			case AudioNotification.NotInTune:
				MainGameplayController.Instance.OpenTuner(false);
				break;

			case AudioNotification.AudioFeedback:
				DisplayMixer();
				break;
		}

		ClosePopup();
	}

	/// <summary>
	/// Returns 0 and shows nothing when this object is inactive, so the caller's stored popup id is
	/// then 0.
	/// </summary>
	public int SetPopup(string text)
	{
		if (!gameObject.activeSelf)
		{
			return 0;
		}

		Vector4 color;
		string buttonText;
		switch (lastNotification)
		{
			case AudioNotification.NoMic:
			case AudioNotification.CannotHear:
			case AudioNotification.ClippingSignal:
				color = popupRedColor;
				buttonText = "Troubleshoot";
				break;

			case AudioNotification.NotInTune:
				color = popupOrangeColor;
				buttonText = "Tuner";
				break;

			case AudioNotification.DeviceChange:
				color = popupGrayColor;
				buttonText = "Audio Setup";
				break;

			case AudioNotification.BacktrackTooLoud:
			case AudioNotification.BacktrackTooLoudByHardware:
				color = popupOrangeColor;
				buttonText = null;
				break;

			case AudioNotification.AudioFeedback:
				color = popupRedColor;
				buttonText = "Adjust Audio";
				break;

			default:
				color = popupGrayColor;
				buttonText = null;
				break;
		}

		return ShowPopup(text, color, buttonText);
	}

	public void DeviceChange(string text)
	{
		lastNotification = AudioNotification.DeviceChange;
		SetPopup(text);
	}

	/// <summary>
	/// Does nothing unless the flag and the popup object are both active; the object itself stays
	/// active after the slide-up animation.
	/// </summary>
	public void ClosePopup()
	{
		if (IsCurrentlyShowingPopup() && popupInfo.gameObject.activeSelf)
		{
			popupAnimations.Play("NewNotificationSlideUp");
			showingPopup = false;

			if (!tuningMode)
			{
				BackgroundSceneCameraController BSCC =
					  GameObject.FindObjectOfType<BackgroundSceneCameraController>();

				if (BSCC != null)
				{
					BSCC.multiplierColorChanger.UpdateColor();
				}
			}
		}
	}

	public bool IsCurrentlyShowingPopup()
	{
		return showingPopup;
	}

	/// <summary>
	/// True only if the id belongs to the newest popup and that popup is still showing.
	/// </summary>
	public bool IsPopUpShowing(int popupId)
	{
		return currentPopupId == popupId && IsCurrentlyShowingPopup();
	}

	/// <summary>
	/// Returns true at least 3 seconds after the last detuning warning, if the tuner was never
	/// visited or was last visited 20 minutes ago or more (a visit at t=500 blocks checks until
	/// t=1700), and if no detuning popup has been shown since Reset.
	/// </summary>
	private bool ShouldCheckTuning(ExerciseSong song)
	{
		if (!ProfileManager.CurrentInstrument.IsTunable() || IsCurrentlyShowingPopup())
		{
			return false;
		}

		float systemTime = Time.realtimeSinceStartup;
		float lastTimeInTuner = DSPManager.GetCurrentSong().GetLastTimeVisitedTuner();
		var shouldCheckAgain = systemTime >= lastTimeOutOfTuneWarningGiven + 3f;
		var tunerNotVisited = lastTimeInTuner <= 0f || (systemTime >= lastTimeInTuner + 20 * 60);
		var weHaventShowedTheTuningProblemPopupTooManyTimes = detuningNotificationsCount < 1;
		return shouldCheckAgain && tunerNotVisited && weHaventShowedTheTuningProblemPopupTooManyTimes;
	}

	/// <summary>
	/// Indices 0 to Count-1 are used as keys, and missing keys are skipped. The first string whose
	/// estimate exceeds 0.33 in absolute value raises one popup and ends the loop; an estimate of
	/// -0.4 triggers it, 0.3 does not.
	/// </summary>
	private void HandleTuningEstimates(KeyedList<int, float> stringTuningEstimates)
	{
		for (var stringIndex = 0; stringIndex < stringTuningEstimates.Count; stringIndex++)
		{
			if (showingPopup)
			{
				return;
			}

			float stringTuningEstimate;
			if (!stringTuningEstimates.TryGetValue(stringIndex, out stringTuningEstimate))
			{
				continue;
			}

			if (Mathf.Abs(stringTuningEstimate) > 0.33f)
			{
				lastNotification = AudioNotification.NotInTune;
				var msg = "Your " + ProfileManager.CurrentInstrument.DisplayString().ToLower() +
				          " sounds slightly out of tune!";
				SetPopup(msg);
				detuningNotificationsCount++;
				lastTimeOutOfTuneWarningGiven = Time.realtimeSinceStartup;
				break;
			}
		}
	}

	/// <summary>
	/// If the tuner has heard nothing 20 seconds after SetTuningMode, one CannotHear popup is
	/// shown; tunerNotified blocks repeats until the mode is set again.
	/// </summary>
	private void TunerMicVolume(ExerciseSong song)
	{
		if (tunerHeardAnything && IsPopUpShowing(gameCantHearYouPopupId))
		{
			if (!popupAnimations.isPlaying)
			{
				ClosePopup();
			}
		}

		if (Time.realtimeSinceStartup - timeAwakeTuner > 20f)
		{
			if (!tunerNotified)
			{
				if (!tunerHeardAnything)
				{
					tunerNotified = true;
					SessionMetrics.QueueEvent("CannotHear", null);
					lastNotification = AudioNotification.CannotHear;
					gameCantHearYouPopupId = SetPopup("Tuner hasn't heard you.");
				}
			}
		}
	}

	private void CloseCannotHearPopup()
	{
		if (IsPopUpShowing(gameCantHearYouPopupId) && !popupAnimations.isPlaying)
		{
			ClosePopup();
		}
	}

	/// <summary>
	/// The checks run in priority order, and at most one popup comes out of each call, because any
	/// visible popup stops the later checks.
	/// </summary>
	private void CheckMicVolume(ExerciseSong song)
	{
		const float heardSomethingDelay = 4f;
		const float clippingDelay = 5f;
		// Input heard within the last 0.1 seconds, or a piano MIDI note, closes the cannot-hear
		// popup, but only once that popup has been visible for more than 1 second.
		if (Time.realtimeSinceStartup - playerAudioLevelRef.lastTimeReallyHeardSomething < 0.1f || midiNotePlayed)
		{
			if (Time.realtimeSinceStartup - _lastTimePopupVisible > 1f)
			{
				CloseCannotHearPopup();
			}
		}

		WelEvaluator evaluator = song.GetWelEvaluator();
		int lastEndedEventIndex = song.GetLastEndedEventIndex();

		// A last ended event index of -1 means no event has ended yet, so there is nothing to
		// judge.
		if (IsCurrentlyShowingPopup() || lastEndedEventIndex == -1 || evaluator == null)
		{
			return;
		}
		float lastTimeMicInputWasClipping = playerAudioLevelRef.GetLastTimeMicInputWasClipping();
		// True if the mic clipped within the last 5 seconds; the check for a value above 0
		// excludes the case of no clipping recorded at all.
		bool isClipping = lastTimeMicInputWasClipping > 0 &&
		                  lastTimeMicInputWasClipping > Time.realtimeSinceStartup - clippingDelay;
		bool heardNothing = playerAudioLevelRef.GetLastTimeHeardSomething() <
		                    Time.realtimeSinceStartup - heardSomethingDelay;
		// True when the mic heard something within the last 4 seconds, but game playback dominated
		// the mic signal for that whole span.
		bool heardSomethingElse =
			playerAudioLevelRef.GetLastTimeWhenGamePlaybackDidNotDominateMicSignal() <
			Time.realtimeSinceStartup - heardSomethingDelay &&
			playerAudioLevelRef.GetLastTimeHeardSomething() > Time.realtimeSinceStartup - heardSomethingDelay;
		var userOctaveRelativeToCorrect = evaluator.UserOctaveRelativeToCorrect;
		var micRelSuccessfulTuning = playerAudioLevelRef.GetMicLevelOnSuccessfulTuningRelativeToGameplayMicLevel();
		// True for guitar or ukulele on the built-in mic and output when the tuning level was
		// below 0.9 of the gameplay level, tuning succeeded within 20 minutes, and more than 8
		// seconds have passed since the last non-single note.
		var shouldComplainAboutGuitarLossOnPlugin = micRelSuccessfulTuning > 0 &&
		                                            micRelSuccessfulTuning < 0.9f &&
		                                            evaluator.SecondsSincePreviousNonSingleNote >
		                                            TimeSpan.FromSeconds(8)
		                                            &&
		                                            (ProfileManager.CurrentInstrument == Instrument.Guitar ||
		                                             ProfileManager.CurrentInstrument == Instrument.Ukulele) &&
		                                            (playerAudioLevelRef.GetLastTimeOfSuccessfulTuning() >
		                                             Time.realtimeSinceStartup - 60 * 20) &&
		                                            mobileUsingBuiltInMic.HasValue &&
		                                            mobileUsingBuiltInMic.Value &&
		                                            mobileUsingBuiltInOutput.HasValue &&
		                                            mobileUsingBuiltInOutput.Value;
		var playerUsingRecorder = song.userInputType == UserInputType.Recording;
		// Until the player has been heard and has 10 successes, silence returns early here and
		// blocks every later check.
		if (!heardAnything || successfulEvents < 10)
		{
			if (heardNothing && !playerUsingRecorder)
			{
				// True when another event exists and starts less than 5 seconds after the last
				// ended one; starts at 10.0 s and 13.5 s qualify.
				var isSecondLastEvent = lastEndedEventIndex < song.GetExerciseEventCount() - 1 &&
				                        song[lastEndedEventIndex + 1].Time.Start - song[lastEndedEventIndex].Time.Start <
				                        TimeSpan.FromSeconds(5.0);

				if (isSecondLastEvent && gameCantHearYouNotificationsPlayedCount < 2)
				{
					gameCantHearYouNotificationsPlayedCount++;
					SessionMetrics.QueueEvent("CannotHear", null);
					lastNotification = AudioNotification.CannotHear;

					// Nothing heard with 12 successes gives the barely-hear popup; nothing heard
					// with 20 or more successes raises the count and queues the metric but shows
					// no popup.
					if (successfulEvents < 10)
					{
						gameCantHearYouPopupId = SetPopup("Privaren can't hear you play.");
					}
					else if (!heardAnything && successfulEvents < 20)
					{
						gameCantHearYouPopupId = SetPopup("Privaren can barely hear you play.");
						evaluator.InformEvaluatorThatPlayerAudioLevelIsLow();
					}
				}

				return;
			}
		}

		if (isClipping && !playerUsingRecorder)
		{
			if (micInputClippingNotificationsShownCount < 1)
			{
				micInputClippingNotificationsShownCount++;
				SessionMetrics.QueueEvent("MicClipping", null);
				lastNotification = AudioNotification.ClippingSignal;
				SetPopup("Privaren has detected too loud sound.");
			}
		}
		else if (heardSomethingElse && !playerUsingRecorder)
		{
			if (backgroudMusicTooLoudNotificationsShownCount < 3)
			{
				backgroudMusicTooLoudNotificationsShownCount++;
				lastNotification = AudioNotification.BacktrackTooLoud;
				SetPopup("Backtrack music sounds too loud. Consider headphones.");
				SessionMetrics.QueueEvent("BacktrackTooLoud", null);
			}
		}
		else if (shouldAlertUserToUseHeadphones && !playerUsingRecorder)
		{
			bool shouldShowPopup = backingTrackVolumeTooHighByHardwareNotificationsCount < 3;
			// The flag is cleared even when the cap is reached, so only CheckMobileUserAudioSetup
			// can set it again.
			shouldAlertUserToUseHeadphones = false;
			if (shouldShowPopup)
			{
				backingTrackVolumeTooHighByHardwareNotificationsCount++;
				lastNotification = AudioNotification.BacktrackTooLoudByHardware;
				SetPopup("Output volume is too high, please lower the volume or use headphones");
			}
		}
		else if (userOctaveRelativeToCorrect.HasValue && userOctaveRelativeToCorrect.Value != 0)
		{
			string octaveText = string.Empty;
			// Only offsets of 1 to 3 octaves produce text; other sizes leave it empty, and then no
			// popup is shown.
			switch (Math.Abs(userOctaveRelativeToCorrect.Value))
			{
				case 1:
					octaveText = "one octave";
					break;
				case 2:
					octaveText = "two octaves";
					break;
				case 3:
					octaveText = "three octaves";
					break;
			}

			if (octaveText.Length > 0)
			{
				// None gives a gray popup with no button.
				lastNotification = AudioNotification.None;
				if (userOctaveRelativeToCorrect.Value < 0)
				{
					SetPopup("Please play " + octaveText + " higher.");
				}
				else if (userOctaveRelativeToCorrect.Value > 0)
				{
					SetPopup("Please play " + octaveText + " lower.");
				}
			}
		}
		else if (shouldComplainAboutGuitarLossOnPlugin)
		{
			var shouldShowPopup = plugInElectricGuitarNotificationsCount < 3;
			if (shouldShowPopup)
			{
				plugInElectricGuitarNotificationsCount++;
				lastNotification = AudioNotification.PlugInElectricGuitar;
				SetPopup("Guitar volume was low while tuning. If you play\nelectric guitar, please plug it in or use an amp.");
			}
		}
	}

	public void DisplayFeedbackMessage()
	{
		lastNotification = AudioNotification.AudioFeedback;
		SetPopup("Guitar audio was set to 0 due to feedback.");
	}

	/// <summary>
	/// The three handlers ignore their arguments and read the whole setup again.
	/// </summary>
	void HandleInputsChanged(List<PlatformAudioManager.InputPortType> obj)
	{
		CheckMobileUserAudioSetup();
	}

	void HandleOutputsChanged(List<PlatformAudioManager.OutputPortType> obj)
	{
		CheckMobileUserAudioSetup();
	}

	void HandleOutputVolumeChanged(double obj)
	{
		CheckMobileUserAudioSetup();
	}
}
