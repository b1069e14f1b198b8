/*
 * Drives the practice-mode control panel during gameplay: three generated toggles (synth playback,
 * metronome, song mute), an auto-speed toggle, a tempo slider, left/right hand buttons and a
 * slide-out panel that hides itself after a delay. The tempo slider maps 0..1 onto playback speeds
 * 0.25..1.25, and the auto-speed feature counts correctly played evaluated events between loop
 * restarts to raise, keep or lower that speed. Entering or leaving practice mode, reported by
 * MainGameplayController, applies or undoes the toggle effects and subscribes or unsubscribes the
 * toggle callbacks. OnEnable starts a metrics session and OnDisable queues it as a "PracticeMode"
 * analytics event with play, bullet and auto-speed times.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using System.Linq;
using UniRx;
using LanleTor;
using Drasaren.WelEvaluator;

public class PracticeModeControlsUI : MonoBehaviour
{
	/// <summary>
	/// Speeds within this distance of 1x are snapped to exactly 1x by SetPlaybackSpeed, e.g. 0.98
	/// becomes 1.0.
	/// </summary>
	private const float SnapToDefaultSpeedThreshold = 0.03f;

	/// <summary>
	/// Staff indices passed to MainGameplayController for single-hand practice; null in the same
	/// calls means no single staff is selected.
	/// </summary>
	private const int LeftHandStaffId = 0;
	private const int RightHandStaffId = 1;

	/// <summary>
	/// Range of the tempo slider: slider 0 is 0.25x and slider 1 is 1.25x, so the span is exactly
	/// 1.0.
	/// </summary>
	private const float slowestPlaybackSpeed = 0.25f;
	private const float highestPlaybackSpeed = 1.25f;
	
	/// <summary>
	/// Step applied per loop by the auto speeder; autoSpeedUpIncrease holds this value while auto
	/// speed is on and 0 while it is off.
	/// </summary>
	private const float autoSpeedUpIncreaseDefault = 0.05f;
	
	public Color speedingUpNotifierColor = Color.green;
	public Color stayingAtSameSpeedNotifierColor = Color.gray;
	public Color slowingDownNotifierColor = Color.red;
	
	public float movementSpeed = 10f;
	public float autoHideDelay = 2f;

	/// <summary>
	/// Auto-hide countdown: Update adds frame time while timerOn is set and collapses the panel
	/// once timeElapsed reaches autoHideDelay.
	/// </summary>
	private float timeElapsed = 0f;
	private bool timerOn = false;
	private bool controlsVisible = false;
	/// <summary>
	/// Panel slide position, 0 = collapsed and 1 = fully offset; the speed is signed and set to 0
	/// once the end is reached, which also stops Update from moving the panel.
	/// </summary>
	private float toggleStatusFade = 0f;
	private float toggleStatusFadeSpeed = 0f;
		
	public GameObject mainControlsRoot;
	
	public GameObject togglePrefab;
	
	public GameObject songEditorControls;

	public GameObject chordDiagramRoot;

	public Transform togglesRoot;
	public float toggleHorizontalSpacingPixels;
	public UISlider tempoSlider;
	public UILabel tempoValueLabel;
	public AutoSpeederToggle autoSpeederToggle;
	public Transform switchButton;
	public Transform movementWrapper;
	public int movementOffset;

	public UISprite background;
	public int pianoBackgroundLeftAnchor;
	public GameObject pianoContent;
	public UISprite leftHandOn, leftHandOff, rightHandOn, rightHandOff;
	public UILabel leftHandText, rightHandText;
	public UIRect[] pianoVerticalSeparators;
	
	private Quaternion switchButtonInitialRotation;
	private float autoSpeedUpIncrease;
	
	private GameObject[] toggles;
	private ios7Toggle metronomeToggle;
	private ios7Toggle guitarSynthToggle;
	private ios7Toggle muteToggle;
	
	private readonly CompositeDisposable subscriptions = new CompositeDisposable();

	private string songId;
	private Song.SongType songType;
	private string songCategory;
	private int[] parts;
	private int bulletTimeSeconds;

	/// <summary>
	/// Per-loop counters read by IncrementPlaybackSpeed; they only grow while the auto-speed toggle
	/// is on and are cleared on restart, after each speed decision and when auto speed is switched.
	/// </summary>
	private int numTotalEventsForSpeedUp;
	private int numCorrectlyPlayedEventsForSpeedUp;

	/// <summary>
	/// Totals for the current enable/disable session; null whenever the component is disabled or
	/// OnEnable returned early, which also stops SendMetrics from running in OnDisable.
	/// </summary>
	private SessionMetrics.SongSessionEventStats eventStats;

	private BackgroundTrackSynthesizer trackSynthesizers;

	private Stopwatch totalTime = new Stopwatch();
	private Stopwatch totalPlayTime = new Stopwatch();
	private Stopwatch autoSpeedUpTime = new Stopwatch();
	/// <summary>
	/// Measures playing time since the last flush; UpdateCurrentBulletTime converts it into
	/// bulletTimeSeconds scaled by the playback speed.
	/// </summary>
	private Stopwatch bulletTime = new Stopwatch();

	void Awake()
	{
		trackSynthesizers = MainGameplayController.Instance.TrackSynthesizers;
		MainGameplayController.OnPracticeModeEnabled += MainGameplayController_OnPracticeModeEnabled;
		
		// Speed 1x maps to slider 0.75, since (1 - 0.25) / 1.0 = 0.75.
		tempoSlider.value = SpeedToSliderValue(1f);

		toggles = new GameObject[3];
		
		for (int i = 0; i < toggles.Length; i++)
		{
			GameObject newToggle = (GameObject)GameObject.Instantiate(togglePrefab);
			newToggle.transform.parent = togglesRoot.transform;
			newToggle.transform.localPosition = Vector3.zero;
			newToggle.transform.localScale = Vector3.one;
				
			toggles[i] = newToggle;

			newToggle.AddComponent<PracticeModeControlsAutoSwitch>().practiceModeControlsUI = this;
			
			newToggle.SetActive(true);
		}

		// Starts the row at minus half its total span, e.g. 3 toggles at 100 pixels spacing gives
		// an offset of -100.
		float toggleGridMinOffset = (toggles.Length - 1) * -0.5f * toggleHorizontalSpacingPixels;
		LayoutUtils.ArrangeTransformGrid(toggles, new Vector3(toggleHorizontalSpacingPixels, 0f, 0f), new Vector3(toggleGridMinOffset, 0f, 0f));

		// The toggle order in the array fixes which control each one is: index 0 synth, 1
		// metronome, 2 mute.
		guitarSynthToggle = toggles[0].GetComponent<ios7Toggle>();
		guitarSynthToggle.toggleLabel.text = "PLAY FOR ME";

		metronomeToggle = toggles[1].GetComponent<ios7Toggle>();
		metronomeToggle.toggleLabel.text = "METRONOME";

		muteToggle = toggles[2].GetComponent<ios7Toggle>();
		muteToggle.toggleLabel.text = "MUTE SONG";

		foreach (GameObject toggle_object in toggles)
		{
			ios7Toggle toggle = toggle_object.GetComponent<ios7Toggle>();
			toggle.ToggledOn = false;
		}
		
		switchButtonInitialRotation = switchButton.transform.localRotation;
		// Syncs the controls with the current mode, since the event may already have fired before
		// this subscription.
		MainGameplayController_OnPracticeModeEnabled(MainGameplayController.Instance.InPracticeMode);
	}
	
	private void OnEnable()
	{
		// In import preview only the song editor controls are shown; there and in onboarding the
		// method returns before subscribing, so no metrics session is started.
		songEditorControls.SetActive(MainGameplayController.Instance.InImportPreviewMode);

		if (OnboardingManager.InOnboardingMode || MainGameplayController.Instance.InImportPreviewMode)
		{
			mainControlsRoot.SetActive(false);
			return;
		}
		else if (!mainControlsRoot.activeSelf)
		{
			mainControlsRoot.SetActive(true);
		}

		SubscribePlaybackEvents();

		SetupPianoControls(IsPossibleToSwitchHands());
		ResetMetrics();
		
		// Need to reset toggles because objects will not necessarily maintain settings after entering new song
		OnGuitarSynthToggled();
		OnSongMuteToggled();
		OnMetronomeToggled();

		UpdateMetricsTimers();
		
		// Each enable starts with the panel collapsed and the switch button at its original angle,
		// matching controlsVisible = false.
		controlsVisible = false;
		toggleStatusFade = 0f;
		toggleStatusFadeSpeed = 0f;
		movementWrapper.transform.localPosition = Vector3.zero;
		switchButton.transform.localRotation = switchButtonInitialRotation;

		eventStats = new SessionMetrics.SongSessionEventStats();
	}

	private void OnDisable()
	{
		// Sends metrics only when OnEnable got far enough to create a session.
		if (eventStats != null)
		{
			SendMetrics();
		}
		eventStats = null;

		UnsubscribePlaybackEvents();
	}

	private void OnDestroy()
	{
		MainGameplayController.OnPracticeModeEnabled -= MainGameplayController_OnPracticeModeEnabled;
		
		// Unsubscribes again here because the component may be destroyed while still enabled.
		UnsubscribePlaybackEvents();
	}
	
	private void Update()
	{
		if (timerOn)
		{
			// Auto-hide: once the delay passes, the timer is cleared and SwitchControls collapses
			// the panel.
			if (this.timeElapsed < this.autoHideDelay)
			{
				this.timeElapsed += Time.deltaTime;
			}
			else
			{
				StopTimer();
				SwitchControls();
			}
		}
		
		if (toggleStatusFadeSpeed != 0f)
		{
			// At the default movementSpeed of 10 the fade covers 0..1 in about a tenth of a
			// second; overshoot is clamped before the position is lerped.
			toggleStatusFade += Time.smoothDeltaTime * toggleStatusFadeSpeed;
			if (toggleStatusFadeSpeed > 0f && toggleStatusFade > 1f || toggleStatusFadeSpeed < 0f && toggleStatusFade < 0f)
				toggleStatusFadeSpeed = 0f;
			toggleStatusFade = Mathf.Clamp(toggleStatusFade, 0f, 1f);
			UIRectTransformUtility.SetLocalPositionX(movementWrapper, Mathf.Lerp(0f, movementOffset, toggleStatusFade));
			// The separators are anchored to moving content, so their anchors are refreshed each
			// frame the panel moves.
			UpdateVerticalPianoSeparatorAnchors();
		}
	}

	private void MainGameplayController_OnPracticeModeEnabled(bool running)
	{
		if (running)
		{
			// Applies each toggle's current state directly; onChange callbacks are only hooked up
			// at the end of this branch.
			OnMetronomeToggled();
			OnGuitarSynthToggled();
			OnSongMuteToggled();

			autoSpeederToggle.ToggledOn = false;
			// With the AutoAutoPractice feature on, auto speed is enabled on entry, which may also
			// drop the slider to 0.5x when it is at or above 0.99x.
			if (FeatureToggles.AutoAutoPractice.IsEnabled)
			{
				SetAutoSpeederEnabled(true);
				autoSpeederToggle.ToggledOn = true;
			}

			// Pushes the slider's current value to the track so the stored tempo takes effect on
			// entry.
			OnTempoSliderValueChanged();
			
			var track = LanleTor.Instance.GetExerciseAudioTrack();
			track.Loop = true;
			
			SubscribeControlCallbacks();
		}
		else
		{
			UnsubscribeSubscribeControlCallbacks();
			
			// On leaving practice mode, looping, metronome, synth and mute are turned off and the
			// speed is reset to 1x.
			LanleTor.Instance.GetExerciseAudioTrack().Loop = false;
			SetMetronomeEnabled(false);
			SetGuitarSynthEnabled(false);
			SetMuteEnabled(false);
			SetAutoSpeederEnabled(false);
			SetPlaybackSpeed(1f);
		}
	}

	private void SubscribePlaybackEvents()
	{
		MainGameplayController.OnSongRestarted += HandleOnSongRestarted;
		MainGameplayController.OnPlayStatusChanged += HandleOnPlayStatusChanged;
		LanleTor.Instance.GetExerciseAudioTrack().OnExerciseAudioTrackLooped += HandleLoopRestart;

		// The evaluator subscription is made once song and evaluator are both ready, through
		// ListenToSong.
		ExerciseSong.DoWithSongAndEvaluatorWhenInitialized(ListenToSong);
	}
	
	private void UnsubscribePlaybackEvents()
	{
		MainGameplayController.OnSongRestarted -= HandleOnSongRestarted;
		MainGameplayController.OnPlayStatusChanged -= HandleOnPlayStatusChanged;
		ExerciseAudioTrack exerciseAudioTrack = LanleTor.Instance.GetExerciseAudioTrack();
		if (exerciseAudioTrack != null)
		{
			exerciseAudioTrack.OnExerciseAudioTrackLooped -= HandleLoopRestart;
		}

		// Drops the evaluator subscription made in ListenToSong.
		subscriptions.Clear();
	}

	private void ListenToSong(ExerciseSong song, Drasaren.WelEvaluator.WelEvaluator evaluator)
	{
		// Clearing first keeps at most one evaluator subscription even if this runs again for a
		// new song.
		subscriptions.Clear();
		subscriptions.Add(evaluator
		                  .EventEvaluated
		                  .Subscribe(EvaluationChangeForSpeedUpNoteCalculations));
	}

	private void UpdateVerticalPianoSeparatorAnchors()
	{
		for (int i = 0; i < pianoVerticalSeparators.Length; i++)
		{
			pianoVerticalSeparators[i].UpdateAnchors();
		}
	}

	public void StartTimer()
	{
		// The auto-hide countdown only runs while the panel is open.
		if (controlsVisible)
		{
			timerOn = true;
		}
	}

	public void StopTimer()
	{
		timerOn = false;
		timeElapsed = 0f;
	}

	public void ResetTimer()
	{
		timeElapsed = 0f;
	}

	/// <summary>
	/// Flips the panel between shown and hidden; Update then animates it toward the new end.
	/// </summary>
	public void SwitchControls()
	{
		controlsVisible = !controlsVisible;

		toggleStatusFadeSpeed = controlsVisible ? movementSpeed : -movementSpeed;

		MainGameplayController.Instance.PracticeModeControlsAreOffset(controlsVisible);

		// Negating the z angle mirrors the switch button, so it points the other way on each
		// switch.
		var e = switchButton.localRotation.eulerAngles;
		switchButton.localRotation = Quaternion.Euler(e.x, e.y, -e.z);

		if (controlsVisible)
		{
			StartTimer();
		}
		else
		{
			StopTimer();
		}
	}

	private void HandleOnPlayStatusChanged(PlaybackState playbackState)
	{
		UpdateMetricsTimers(playbackState);
	}

	private void HandleOnSongRestarted()
	{
		ResetSpeedUpNoteCounters();
	}

	private void HandleLoopRestart(TimeSpan currentTime)
	{
		IncrementPlaybackSpeed();
	}

	// Called from loop callback as well as from end-of-session dialog
	public void IncrementPlaybackSpeed()
	{
		// Nothing was counted since the last decision (e.g. auto speed off, or no events in the
		// loop), so the speed is left alone.
		if (numTotalEventsForSpeedUp == 0) return;

		if (AdLessonController.Instance.NoFeedbackToUser)
		{
			ResetSpeedUpNoteCounters();
			return;
		}
		
		// Decision thresholds: below 60% slows down, above 90% speeds up unless already at 1.25x,
		// otherwise keeps the speed. For example 11/20 = 0.55 slows, 18/20 = 0.9 keeps, 19/20 =
		// 0.95 speeds up.
		float percent = (float)this.numCorrectlyPlayedEventsForSpeedUp / (float)this.numTotalEventsForSpeedUp;

		String notification = "Keeping current speed, got " + numCorrectlyPlayedEventsForSpeedUp + " correct out of " + numTotalEventsForSpeedUp;
		Color notificationColor = this.stayingAtSameSpeedNotifierColor;

		var track = LanleTor.Instance.GetExerciseAudioTrack();
		var currentSpeed = (float)track.PlaybackSpeed;

		float speedChange = 0f;
		if (percent < 0.6f)
		{
			speedChange = -autoSpeedUpIncrease;
			notification = "Slowing down tempo, got " + numCorrectlyPlayedEventsForSpeedUp + " correct out of " + numTotalEventsForSpeedUp;
			notificationColor = this.slowingDownNotifierColor;
		}
		else if (percent > 0.9f && currentSpeed < highestPlaybackSpeed)
		{
			speedChange = autoSpeedUpIncrease;
			notification = "Speeding up, got " + numCorrectlyPlayedEventsForSpeedUp + " correct out of " + numTotalEventsForSpeedUp;
			notificationColor = this.speedingUpNotifierColor;

			if (FeatureToggles.SuggestBackToPerform.IsEnabled)
			{
				// The popup appears only when this step would cross 1x, e.g. 0.97 + 0.05 = 1.02;
				// the speed change then waits for the user's answer in the callback and is skipped
				// if they switch to perform mode.
				if (currentSpeed <= 1f && currentSpeed + speedChange > 1f)
				{
					MainGameplayController.Instance.Pause(true);

					GenericChoicePopup.Show(
						"You are ready to perform!",
						"It looks like you are doing well with this song. Would you like to switch to perform mode?",
						new[] { "Yes, I'm ready!", "No yet" },
						choice =>
						{
							MainGameplayController.Instance.TogglePause(); // Resume playback

							var trackingData = new Dictionary<string, string>() { { "Source", "Ready To Perform Dialog" } };
							if (choice == 0)
							{
								AnalyticsTracker.TrackEvent("Yes", trackingData, isPartOfSession: false);
								MainGameplayController.Instance.TogglePracticeMode();
							}
							else
							{
								AnalyticsTracker.TrackEvent("No", trackingData, isPartOfSession: false);
								FinalizeIncrementPlaybackSpeed(notification, notificationColor, speedChange);
							}
						});
					return;
				}
			}
		}

		FinalizeIncrementPlaybackSpeed(notification, notificationColor, speedChange);
	}

	/// <summary>
	/// Shows the notification and writes the new clamped speed to the slider, e.g. 1.22 + 0.05 is
	/// clamped to 1.25 and stored as slider 1.0.
	/// </summary>
	private void FinalizeIncrementPlaybackSpeed(String notification, Color notificationColor, float speedChange)
	{
		if (GameplayStatusNotifierController.NotifierUI != null)
		{
			GameplayStatusNotifierController.NotifierUI.ShowPopup(notification, notificationColor);
		}
		
		var track = LanleTor.Instance.GetExerciseAudioTrack();
		var currentSpeed = (float)track.PlaybackSpeed;

		currentSpeed += speedChange;

		currentSpeed = Mathf.Clamp(currentSpeed, slowestPlaybackSpeed, highestPlaybackSpeed);
		tempoSlider.value = SpeedToSliderValue(currentSpeed);

		// Starts a fresh count for the next loop.
		ResetSpeedUpNoteCounters();
	}

	public void OnTempoSliderClickRelease()
	{
		MenuSounds.Play(MenuSounds.Sound.BUTTON_CLICK);
	}

	/// <summary>
	/// Registered only while in practice mode, so toggle changes outside it do not reach the audio
	/// tracks.
	/// </summary>
	private void SubscribeControlCallbacks()
	{
		EventDelegate.Add(metronomeToggle.onChange, OnMetronomeToggled);
		EventDelegate.Add(guitarSynthToggle.onChange, OnGuitarSynthToggled);
		EventDelegate.Add(muteToggle.onChange, OnSongMuteToggled);
		EventDelegate.Add(autoSpeederToggle.onChange, OnAutoSpeederToggled);
	}

	private void UnsubscribeSubscribeControlCallbacks()
	{
		EventDelegate.Remove(metronomeToggle.onChange, OnMetronomeToggled);
		EventDelegate.Remove(guitarSynthToggle.onChange, OnGuitarSynthToggled);
		EventDelegate.Remove(muteToggle.onChange, OnSongMuteToggled);
		EventDelegate.Remove(autoSpeederToggle.onChange, OnAutoSpeederToggled);
	}

	private void ResetSpeedUpNoteCounters()
	{
		numTotalEventsForSpeedUp = 0;
		numCorrectlyPlayedEventsForSpeedUp = 0;
	}

	private void EvaluationChangeForSpeedUpNoteCalculations(Drasaren.WelEvaluator.EventSuccessAndTiming eventSuccessAndTiming)
	{
		if (AdLessonController.Instance.NoFeedbackToUser)
		{
			return;
		}
		
		// Events arriving while this object is inactive are ignored, as eventStats is null then.
		if (!gameObject.activeSelf)
		{
			return;
		}
		
		// Do not take feedback-only events into account
		if (eventSuccessAndTiming.EvaluationMode == Drasaren.WelEvaluator.EvaluationMode.duringMetering)
		{
			return;
		}
		
		// Ignore meta events
		if (eventSuccessAndTiming.Event.Type.IsMetaEvent())
		{
			return;
		}
		
		// Only count notes from the loop, if any loop has been set
		var loopStart = TimeSpan.Zero;
		var loopEnd = TimeSpan.MaxValue;
		var track = LanleTor.Instance.GetExerciseAudioTrack();
		if (track.Loop)
		{
			// The window starts 20 ms before the loop start so events timed just before it still
			// count.
			loopStart = track.LoopStartTime - TimeSpan.FromMilliseconds(20.0);
			loopEnd = track.LoopEndTime;
		}
		var eventTime = eventSuccessAndTiming.Event.Time.Start;
		if (!(loopStart <= eventTime && eventTime <= loopEnd))
		{
			return;
		}

		if (eventSuccessAndTiming.Success)
		{
			// Session stats always count; the speed-up counters only count while the auto-speed
			// toggle is on.
			this.eventStats.SuccessfulEvents++;

			if (autoSpeederToggle.ToggledOn)
			{
				this.numCorrectlyPlayedEventsForSpeedUp++;
			}
		}

		if (eventSuccessAndTiming.Event.Type == Drasaren.WelEvaluator.ExerciseEventType.Chord)
		{
			if (eventSuccessAndTiming.Success)
			{
				eventStats.AddSuccessfulChord(eventSuccessAndTiming.Event.Name);
			}
			
			// Chords are counted twice over: in the chord totals and in the general event totals
			// below.
			eventStats.EvaluatedChords++;
		}
		
		this.eventStats.EvaluatedEvents++;

		if (autoSpeederToggle.ToggledOn)
		{
			this.numTotalEventsForSpeedUp++;
		}
	}

	private void OnAutoSpeederToggled()
	{
		SetAutoSpeederEnabled(autoSpeederToggle.ToggledOn);
	}
	
	private void OnMetronomeToggled()
	{
		SetMetronomeEnabled(metronomeToggle.ToggledOn);
	}

	private void SetMetronomeEnabled(bool newState)
	{
		if (trackSynthesizers != null)
		{
			var track = trackSynthesizers.GetMetronomeTrackSynthesizer();
			if (track != null)
			{
				track.DoPlay = newState;
			}
		}
	}

	private void SetGuitarSynthEnabled(bool newState)
	{
		if (trackSynthesizers != null)
		{
			var track = trackSynthesizers.GetExerciseTrackSynthesizer();
			if (track != null)
			{
				track.DoPlay = newState;
			}
		}
	}
	
	private void OnGuitarSynthToggled()
	{
		SetGuitarSynthEnabled(guitarSynthToggle.ToggledOn);
	}
	
	private void SetMuteEnabled(bool newState)
	{
		var track = LanleTor.Instance.GetExerciseAudioTrack();
		if (track != null)
		{
			track.Mute = newState;
		}

		// Without a loaded audio track, muting stops the background track synthesizers instead.
		if (!track.HasAudioTrackLoaded() && trackSynthesizers != null)
		{
			trackSynthesizers.PlaybackBackgroundTracks(!newState);
		}
	}
	
	/// <summary>
	/// Linear map between speed and slider position; the two methods below are inverses, e.g. speed
	/// 0.5 ↔ slider 0.25.
	/// </summary>
	private float SpeedToSliderValue(float speed)
	{
		return (speed - slowestPlaybackSpeed) / (highestPlaybackSpeed-slowestPlaybackSpeed);
	}

	private float SliderValueToSpeed(float sliderValue)
	{
		return sliderValue * (highestPlaybackSpeed - slowestPlaybackSpeed) + slowestPlaybackSpeed;
	}

	private void SetAutoSpeederEnabled(bool enable)
	{
		// Does nothing outside practice mode, so the increase and counters keep their previous
		// values there.
		if (!MainGameplayController.Instance.InPracticeMode)
		{
			return;
		}

		// Starts or stops the auto-speed stopwatch to match the toggle.
		UpdateMetricsTimers();

		this.autoSpeedUpIncrease = (enable ? autoSpeedUpIncreaseDefault : 0);

		ResetSpeedUpNoteCounters();

		// If speed is at or above normal and Auto speed is being enabled, slow down speed to ensure there is an automatic speed increase
		if (enable && tempoSlider.value >= SpeedToSliderValue(0.99f))
		{
			tempoSlider.value = SpeedToSliderValue(0.5f);
		}
	}

	private void OnSongMuteToggled()
	{
		SetMuteEnabled(muteToggle.ToggledOn);
	}

	// Returns the speed which was really set
	private float SetPlaybackSpeed(float speed)
	{
		// Credits the bullet time played so far at the old speed before the speed changes.
		UpdateCurrentBulletTime();
		
		if (Math.Abs(speed - 1f) < SnapToDefaultSpeedThreshold)
			speed = 1f;

		var track = LanleTor.Instance.GetExerciseAudioTrack();
		if (track != null)
		{
			track.SetPlaybackSpeed(speed);
			// Returns the speed the track reports after the call, which may differ from the one
			// requested.
			return (float)track.PlaybackSpeed;
		}

		return speed;
	}

	public void OnTempoSliderValueChanged()
	{
		float speed = tempoSlider.value;

		speed = SliderValueToSpeed(speed);
		var newspeed = SetPlaybackSpeed(speed);

		tempoValueLabel.text = (newspeed*100.0f).ToString("0") + "%";

		// If the applied speed differs from the slider's by more than 0.02, the slider is moved to
		// match; a snap from 0.99 to 1.0 (0.01) leaves it as it is.
		if (Math.Abs(newspeed - speed) > 0.02f)
		{
			tempoSlider.value = SpeedToSliderValue(newspeed);
		}
	}

	public void OnSaveEditorSong()
	{
		var mainGameplayController = MainGameplayController.Instance;
		mainGameplayController.Pause(true);
		SongSavePage.ShowForSong(mainGameplayController.LoadedSongData, mainGameplayController.LoadedExerciseData as XmlExerciseData);
	}

	public void OnBackFromSongEditor()
	{
		MainGameplayController.Instance.ExitMainGameplay(null);
	}

	private void ResetMetrics()
	{
		totalTime.Reset();
		// Total time runs from enable to SendMetrics whether playing or not; the other stopwatches
		// only run while playing.
		totalTime.Start();
		
		totalPlayTime.Reset();
		
		autoSpeedUpTime.Reset();
		
		bulletTime.Reset();

		bulletTimeSeconds = 0;
		songId = MainGameplayController.Instance.LoadedSongData.SongId;
		songType = MainGameplayController.Instance.LoadedSongData.Type;
		var mission = MissionManager.CurrentMission;
		// A current mission's category takes precedence over the song's own category.
		songCategory = mission != null ? mission.Category : MainGameplayController.Instance.LoadedSongData.Category;
		parts = MainGameplayController.Instance.LoadedPartIds;
	}
	
	private void UpdateMetricsTimers(PlaybackState playbackState)
	{
		if (playbackState == PlaybackState.Playing)
		{
			totalPlayTime.Start();
			bulletTime.Start();

			if (autoSpeederToggle.ToggledOn)
			{
				autoSpeedUpTime.Start();
			}
			else
			{
				autoSpeedUpTime.Stop();
			}
		}
		else
		{
			totalPlayTime.Stop();
			bulletTime.Stop();
			autoSpeedUpTime.Stop();
		}
	}

	private void UpdateMetricsTimers()
	{
		// Uses the controller's current playback state when no state change event is being
		// handled.
		UpdateMetricsTimers(MainGameplayController.Instance.PlaybackState);
	}

	private void SendMetrics()
	{
		if (!MainGameplayController.Instance.InImportPreviewMode)
		{
			// Flushes pending bullet time before it is read below.
			UpdateCurrentBulletTime();

			long playTimeSeconds = (long) totalPlayTime.Elapsed.TotalSeconds;

			var parameters = new EventParameters(null);
			parameters.Set("total", (long) totalTime.Elapsed.TotalSeconds);
			// Current seconds since 1970 (UTC) minus the seconds spent playing.
			parameters.Set("time", (long) (DateUtility.UtcNow() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds - playTimeSeconds);
			parameters.Set("duration", playTimeSeconds);
			parameters.Set("bullet", (long) bulletTimeSeconds);
			parameters.Set("auto_speed_up", (long) autoSpeedUpTime.Elapsed.TotalSeconds);
			parameters.Set("sid", songId);
			parameters.Set("type", (int) songType);
			parameters.Set("category", songCategory);
			parameters.Set("parts", parts);
			parameters.Set("notesEvaluated", eventStats.EvaluatedEvents);
			parameters.Set("notesGreen", eventStats.SuccessfulEvents);
			parameters.Set("chordsEvaluated", eventStats.EvaluatedChords);
			parameters.Set("chordsGreen", eventStats.SuccessfulChords);
			parameters.Set("chordsGreenPerKind", eventStats.SuccessfulChordsPerKind);
			parameters.Set("fromMenu", SessionMetrics.GetMenuPlayedFrom());

			SessionMetrics.QueueEvent("PracticeMode", parameters);
		}
	}

	private void UpdateCurrentBulletTime()
	{
		var track = LanleTor.Instance.GetExerciseAudioTrack();
		if (track == null) return;

		if (bulletTime.Elapsed.TotalSeconds > 0.0)
		{
			// Dividing by the speed, capped at 1, counts slowed play as the real-time equivalent,
			// e.g. 10 s at 0.5x adds 20 s while 10 s at 1.25x adds 10 s; the fraction is dropped
			// on each flush.
			float currentBulletTime = (float) bulletTime.Elapsed.TotalSeconds / Mathf.Min((float) track.PlaybackSpeed, 1.0f);
			bulletTimeSeconds += (int) currentBulletTime;

			// Restarts measurement from now so the same interval is not counted twice.
			bulletTime.Reset();
			bulletTime.Start();
		}
	}

	private void SetupPianoControls(bool possibleToSwitch)
	{
		// When hands can be switched, the background's left anchor is moved to make room for the
		// piano content, otherwise it goes back to 0.
		var bgTargetAnchor = possibleToSwitch ? pianoBackgroundLeftAnchor : 0;
		var reset = bgTargetAnchor != background.leftAnchor.absolute;
		if (reset) {
			background.leftAnchor.absolute = bgTargetAnchor;
			background.ResetAnchors();
			background.UpdateAnchors();
		}

		var updateContent = possibleToSwitch != pianoContent.activeSelf;
		if (updateContent) {
			pianoContent.SetActive(possibleToSwitch);
		}

		if (possibleToSwitch) {
			// Hand buttons are only refreshed while the piano content is visible.
			SetupHandButtons(GetCurrentlyLoadedStaffIndex());
		}
	}
	
	private void SetupHandButtons(int? loadedStaffIndex)
	{
		// The hand whose staff index is loaded shows its off sprite and grey text; a null index
		// shows both hands as on.
		var showLeftOn = loadedStaffIndex != LeftHandStaffId;
		var showRightOn = loadedStaffIndex != RightHandStaffId;

		leftHandOn.enabled = showLeftOn;
		leftHandOff.enabled = !showLeftOn;
		leftHandText.color = showLeftOn ? Color.white : this.stayingAtSameSpeedNotifierColor;
		
		rightHandOn.enabled = showRightOn;
		rightHandOff.enabled = !showRightOn;
		rightHandText.color = showRightOn ? Color.white : this.stayingAtSameSpeedNotifierColor;
	}
	
	private int? GetCurrentlyLoadedStaffIndex()
	{
		return MainGameplayController.Instance.LoadedStaffIndex;
	}

	private void SetCurrentStaffIndex(int? staffIndex)
	{
		MainGameplayController.Instance.UseOnlySelectedStaff(staffIndex);
	}
	
	private bool IsPossibleToSwitchHands()
	{
		return MainGameplayController.Instance.IsPossibleToSwitchStaves();
	}
	
	private void ToggleHand(int index)
	{
		var currentIndex = GetCurrentlyLoadedStaffIndex();
		// Choosing the hand that is already selected clears the selection (null), otherwise that
		// hand's index is selected, e.g. 0 then 0 again gives null.
		var loadedStaffIndex = currentIndex == index ? (int?) null : index;
		SetCurrentStaffIndex(loadedStaffIndex);
		SetupHandButtons(loadedStaffIndex);
	}
	
	public void ToggleLeftHand()
	{
		ToggleHand(LeftHandStaffId);
	}
	
	public void ToggleRightHand()
	{
		ToggleHand(RightHandStaffId);
	}
}
