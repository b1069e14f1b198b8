/*
 * Runs the practice-mode control bar: tempo slider, metronome, synth and mute switches, auto
 * speed-up, the piano hand selector, and a metrics event for each session. Awake hooks the
 * practice-mode flag and applies its current value, which resets the controls and adds or removes
 * the switch callbacks. OnEnable subscribes to playback, loop and evaluation events and restarts
 * the metrics stopwatches; OnDisable sends the metrics and unsubscribes. Each evaluated note
 * inside the loop window updates per-loop counters, and each loop restart turns their ratio into a
 * new slider value, which OnTempoSliderValueChanged maps to a playback speed. Update slides the
 * panel and hides it after the pointer has been away for a while.
 */
using System;
using System.Diagnostics;
using System.Linq;
using DSP.Audio.Utilities;
using Facebook.Unity;
using KochavaUnity;
using Notes.Staves;
using Notes.TrackSynthesizing;
using LanleTor;
using LanleTor.DrasarenAudio;
using Queues;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Easing = DG.Tweening.Ease;
using PlaybackSettings = LanleTor.DrasarenAudio.ExerciseAudioTrackPlaybackSettings;
using Debug = UnityEngine.Debug;
using Drasaren.WelEvaluator;
using UniRx;
using System.Collections.Generic;

public class PracticeModeControlsUI : MenuPage<PracticeModeControlsUI>, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// These apply to the per-loop correct ratio: below 0.6 slows down and above 0.9 speeds up. For
    /// example, 5/10 (0.5) slows, 10/10 speeds up, and 9/10 (exactly 0.9) keeps the tempo.
    /// </summary>
    private const float AutoSlowDownThreshold = 0.6f;
    private const float AutoSpeedUpThreshold = 0.9f;

    /// <summary>
    /// Each is filled with the correct count and the total events of the loop, e.g. "7/10 – Keeping
    /// tempo"; CorrectRatioMessage is used when auto speed-up is off.
    /// </summary>
    private const string SameSpeedMessage = "{0}/{1} – Keeping tempo";
    private const string AutoSlowDownMessage = "{0}/{1} – Slowing down";
    private const string AutoSpeedUpMessage = "{0}/{1} – Speeding up";
    private const string CorrectRatioMessage = "Correct: {0}/{1}";

    // Used to snap playback speed to 100% when within this margin
    private const float SnapToDefaultSpeedThreshold = 0.03f;

    /// <summary>
    /// These are the slider ends: slider 0 maps to 0.25x and slider 1 to 1.25x, so 1.0x sits at
    /// slider 0.75.
    /// </summary>
    private const float SlowestPlaybackSpeed = 0.25f;
    private const float HighestPlaybackSpeed = 1.25f;

    /// <summary>
    /// Copied into autoSpeedUpIncrease when auto speed-up is enabled; that field is 0 while it is
    /// off.
    /// </summary>
    private const float AutoSpeedUpIncreaseDefault = 0.05f;

    /// <summary>
    /// How far to move down when fully hidden
    /// </summary>
    private const int MovementOffset = -40;

    /// <summary>
    /// Number of 100%-units per second to move up/down
    /// </summary>
    private const float MovementSpeed = 10f;

    /// <summary>
    /// How long until the menu gets hidden when mouse isn't hovering over it anymore
    /// </summary>
    private const float AutoHideDelay = 2.5f;

    /// <summary>
    /// The staff id for the left hand.
    /// </summary>
    private const int LeftHandStaffId = 0;
    /// <summary>
    /// The staff id for the right hand.
    /// </summary>
    private const int RightHandStaffId = 1;

    /// <summary>
    /// The size of the background frame for the small practice mode
    /// </summary>
    private const int DefaultPracticeModeSize = 550;

    /// <summary>
    /// The size of the background frame for the practice mode with the piano type selected.
    /// </summary>
    private const int PianoPracticeModeSize = 790;


    /// <summary>
    /// Deactivated during onboarding and import preview, where no other controls are set up.
    /// </summary>
    [SerializeField, Header("General")]
    private GameObject MainControlsRoot;

    /// <summary>
    /// Resized to 550 by default or 790 with piano content, and moved vertically by Update.
    /// </summary>
    [SerializeField]
    private RectTransform BackgroundRectTrans;

    [SerializeField, Header("Upper menu")]
    private Switch MetronomeToggle;

    [SerializeField]
    private Switch GuitarSynthToggle;

    [SerializeField]
    private Switch MuteToggle;

    [SerializeField]
    private GameObject MenuExpandButton;

    [SerializeField, Header("Lower menu")]
    private Slider TempoSlider;

    [SerializeField]
    private Text TempoSliderLabel;

    [SerializeField]
    private AutoSpeederToggle AutoSpeederToggle;

    /// <summary>
    /// Its z rotation is negated by each SwitchControls call and restored on enable.
    /// </summary>
    [SerializeField]
    private Transform SwitchButton;

    /// <summary>
    /// Alpha is 0 while the track's PlaybackSourceAudible is true and 0.5 otherwise.
    /// </summary>
    [SerializeField]
    Text clickOnlyText;

    [SerializeField, Header("Piano Stuff")]
    private GameObject PianoContent;

    /// <summary>
    /// SwitchControls shows the small dividers while controlsVisible is false and the big ones
    /// while it is true.
    /// </summary>
    [SerializeField]
    private GameObject PianoSmallDividers;

    [SerializeField]
    private GameObject PianoBigDividers;

    // Things for the single staff buttons
    [SerializeField]
    private GameObject LeftHandEnabled;
    [SerializeField]
    private GameObject LeftHandDisabled;

    [SerializeField]
    private GameObject RightHandEnabled;
    [SerializeField]
    private GameObject RightHandDisabled;

    [SerializeField]
    private Text LeftHandText;
    [SerializeField]
    private Text RightHandText;

    /// <summary>
    /// Applied to a hand's label while that hand's button is shown in its disabled state.
    /// </summary>
    [SerializeField]
    Color PianoHandDiableColor;

    // This object holds subscriptions that are alive for the whole lifecycle of the practice mode..
    private readonly CompositeDisposable subscriptions = new CompositeDisposable();

    /// <summary>
    /// Set in Awake; its y is the start of the slide, and MovementOffset is the end.
    /// </summary>
    private Vector3 defaultPosition;

    /// <summary>
    /// Counted up by Update while timerOn is set; reaching AutoHideDelay calls SwitchControls.
    /// </summary>
    private float timeElapsed;
    private bool timerOn;
    /// <summary>
    /// StartTimer does nothing while this is false.
    /// </summary>
    private bool controlsVisible;
    /// <summary>
    /// 0 puts the panel at defaultPosition and 1 at MovementOffset; toggleStatusFadeSpeed moves it
    /// by ±10 per second, and a speed of 0 means no slide is running.
    /// </summary>
    private float toggleStatusFade;
    private float toggleStatusFadeSpeed;

    private Quaternion switchButtonInitialRotation;

    /// <summary>
    /// Captured by ResetMetrics on enable and reported by SendMetrics.
    /// </summary>
    private string songId;
    private MusicEventType songType;
    private string songCategory;
    private int[] parts;

    /// <summary>
    /// totalTime runs from enable; totalPlayTime and bulletTime run only while playing;
    /// autoSpeedUpTime runs only while playing with auto speed-up on.
    /// </summary>
    private Stopwatch totalTime = new Stopwatch();
    private Stopwatch totalPlayTime = new Stopwatch();
    private Stopwatch autoSpeedUpTime = new Stopwatch();
    private Stopwatch bulletTime = new Stopwatch();
    /// <summary>
    /// Whole seconds banked from bulletTime by UpdateCurrentBulletTime, scaled to song time.
    /// </summary>
    private int bulletTimeSeconds;

    private float autoSpeedUpIncrease;
    /// <summary>
    /// Static, so the chosen tempo carries over to a later instance; Awake restores the slider from
    /// it.
    /// </summary>
    private static float currentPlaybackSpeed = 1f;

    /// <summary>
    /// Filled by EvaluationChangeForSpeedUpNoteCalculations and cleared after each loop decision,
    /// on song restart and when auto speed-up is set.
    /// </summary>
    private int numTotalEventsInLoop;
    private int numCorrectlyPlayedEventsInLoop;

    /// <summary>
    /// Made in OnEnable and nulled in OnDisable; a non-null value marks a session whose metrics are
    /// still to be sent.
    /// </summary>
    private SessionMetrics.EventStatCollector eventStats;

    private TrackSynthesizerCollection trackSynthesizers;

    public static void Show()
    {
        CreateInstance();
        Instance.Open();
    }

    public static void Hide()
    {
        // Hiding before any Show is a no-op.
        if (Instance == null)
            return;

        Instance.Close();
    }

    protected override void Awake()
    {
        base.Awake();

        defaultPosition = new Vector3(-10, 90, 0);
        // Cached once here; the synth setters null-check it before use.
        trackSynthesizers = MainGameplayController.Instance.TrackSynthesizers;

        // Listen to changes in the audible playback source
        ExerciseAudioTrack.Instance.ObserveEveryValueChanged((t) => t.PlaybackSourceAudible)
            .Subscribe((playingAsClickOnly) =>
            {
                // When the value becomes false, the metronome synth is turned on. When it is true,
                // the synth is turned off only if the metronome switch is off.
                UIHelpers.SetAlpha(clickOnlyText, playingAsClickOnly ? 0f : 0.5f);
                if (playingAsClickOnly && !MetronomeToggle.Value)
                {
                    SetMetronomeEnabled(false);
                }
                else if (!playingAsClickOnly)
                {
                    SetMetronomeEnabled(true);
                }
            }).AddTo(this);
            
        // This is a static event, so OnDestroy removes the handler to keep a destroyed page from
        // being called.
        MainGameplayController.OnPracticeModeEnabled += MainGameplayController_OnPracticeModeEnabled;

        // The slider is restored before the handler below calls OnTempoSliderValueChanged, which
        // reads it.
        TempoSlider.value = SpeedToSliderValue(currentPlaybackSpeed);
        // Saved so that OnEnable can undo the flips made by SwitchControls.
        switchButtonInitialRotation = SwitchButton.transform.localRotation;

        // Don't subscribe to these events here, we don't want these callbacks to be overwritten by subscribing + unsubscribing
        MainGameplayController_OnPracticeModeEnabled(MainGameplayController.Instance.InPracticeMode);

        if (PracticeModeVideoController.ShouldShow)
        {
            ShowPracticeModeGuide();
        }
    }

    private void ShowPracticeModeGuide()
    {
        var variant = PracticeModeVideoController.Variant;
        // Variant yields only Video or None, so only the video path is taken.
        if (variant == PracticeModeVideoPromptVariant.Video)
        {
            PracticeModeVideoController.ShowPracticeModeGuide();
        }
    }

    private void OnEnable()
    {
        // Reset first, so SetupPianoControls can enlarge it again when piano content is used.
        MathUtils.SetAllSizesDelta(BackgroundRectTrans, DefaultPracticeModeSize);

        if (MainGameplayController.Instance.InImportPreviewMode)
        {
            SongEditorControls.Show();
        }
        else
        {
            SongEditorControls.Hide();
        }

        // if we're in onboarding or import preview - we do not need any more of the controls
        if (Onboarding.InOnboardingMode || MainGameplayController.Instance.InImportPreviewMode)
        {
            // Returning here leaves eventStats null, so OnDisable sends no metrics for onboarding
            // or preview.
            MainControlsRoot.gameObject.SetActive(false);
            return;
        }

        if (!MainControlsRoot.gameObject.activeSelf) MainControlsRoot.gameObject.SetActive(true);

        SubscribePlaybackEvents();

        SetupPianoControls(IsPossibleToSwitchHands());

        // The timers are updated right after the reset, so the play stopwatches start at once if
        // playback is already running.
        ResetMetrics();
        UpdateMetricsTimers();

        // Puts the panel back at rest: retracted, not sliding, arrow unrotated and at
        // defaultPosition.
        controlsVisible = false;
        toggleStatusFade = 0;
        toggleStatusFadeSpeed = 0;
        SwitchButton.transform.localRotation = switchButtonInitialRotation;
        BackgroundRectTrans.anchoredPosition = defaultPosition;

        eventStats = new SessionMetrics.EventStatCollector();
    }

    private void OnDisable()
    {
        // Metrics are sent once per enabled session; nulling eventStats keeps a second disable
        // from sending again.
        if (eventStats != null)
        {
            SendMetrics();
        }
        eventStats = null;
        UnsubscribePlaybackEvents();
    }

    protected override void OnDestroy()
    {
        MainGameplayController.OnPracticeModeEnabled -= MainGameplayController_OnPracticeModeEnabled;
        UnsubscribePlaybackEvents();
        base.OnDestroy();
    }

    void Update()
    {
        // The countdown is held while the pointer is over the panel, even if the timer is on.
        if (timerOn && !overwriteCheck)
        {
            if (timeElapsed < AutoHideDelay)
            {
                timeElapsed += Time.deltaTime;
            }
            else
            {
                StopTimer();
                SwitchControls();
            }
        }

        if (toggleStatusFadeSpeed != 0)
        {
            // Example: at speed 10 and about 60 fps, the fade moves about 0.17 per frame and takes
            // about six frames. It is then clamped to the 0–1 range and the speed is zeroed.
            toggleStatusFade += Time.smoothDeltaTime * toggleStatusFadeSpeed;
            if ((toggleStatusFadeSpeed > 0 && toggleStatusFade > 1) || (toggleStatusFadeSpeed < 0 && toggleStatusFade < 0))
            {
                toggleStatusFadeSpeed = 0;
            }
            toggleStatusFade = Mathf.Clamp(toggleStatusFade, 0, 1);
            BackgroundRectTrans.anchoredPosition = new Vector2(defaultPosition.x, Mathf.Lerp(defaultPosition.y, MovementOffset, toggleStatusFade));
        }
    }

    /// <summary>
    /// True between pointer enter and exit.
    /// </summary>
    bool overwriteCheck = false;
    public void OnPointerEnter(PointerEventData eventData)
    {
        overwriteCheck = true;
        StopTimer();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        overwriteCheck = false;
        // StartTimer only arms the countdown if the panel is out.
        StartTimer();
    }

    private void MainGameplayController_OnPracticeModeEnabled(bool isPracticeMode)
    {
        // The handlers are called directly before SubscribeControlCallbacks, so these resets apply
        // state without going through the switch listeners.
        if (isPracticeMode)
        {
            // Show chords reminder before practice mode starts.
            ChordDiagramShower.Show();
            // Reset the following 
            OnTempoSliderValueChanged();
            this.AutoSpeederToggle.ToggledOn = false;
            ExerciseAudioTrack.Instance.Loop = true;
            OnMetronomeToggled(false);
            OnGuitarSynthToggled(false);
            OnMuteSongToggled(false);
            SubscribeControlCallbacks();
        }
        else
        {
            ChordDiagramShower.Hide();
            // The callbacks are removed first, then looping stops and the audio aids are switched
            // off.
            UnsubscribeSubscribeControlCallbacks();
            ExerciseAudioTrack.Instance.Loop = false;
            SetMetronomeEnabled(false);
            SetGuitarSynthEnabled(false);
            SetMuteEnabled(false);
            SetAutoSpeederEnabled(false);
            // Only the track speed is reset; currentPlaybackSpeed and the slider keep their value
            // for the next practice session.
            SetPlaybackSpeed(1f);
        }
    }

    private void SubscribePlaybackEvents()
    {
        // Paired with UnsubscribePlaybackEvents, which is called from both OnDisable and
        // OnDestroy.
        MainGameplayController.OnSongRestarted += HandleOnSongRestarted;
        MainGameplayController.OnPlayStatusChanged += HandleOnPlayStatusChanged;
        ExerciseAudioTrack.Instance.OnExerciseAudioTrackLooped += HandleLoopRestart;
        // ListenToSong runs once the song and its evaluator are ready.
        ExerciseSong.DoWithSongAndEvaluatorWhenInitialized(ListenToSong);
    }

    private void UnsubscribePlaybackEvents()
    {
        MainGameplayController.OnSongRestarted -= HandleOnSongRestarted;
        MainGameplayController.OnPlayStatusChanged -= HandleOnPlayStatusChanged;
        var audioTrack = ExerciseAudioTrack.Instance;
        if (audioTrack != null)
        {
            audioTrack.OnExerciseAudioTrackLooped -= HandleLoopRestart;
        }
        // Drops the evaluator subscription made in ListenToSong.
        subscriptions.Clear();
    }

    private void ListenToSong(ExerciseSong song, WelEvaluator evaluator)
    {
        // Cleared first, so repeated calls leave a single evaluator subscription.
        subscriptions.Clear();
        subscriptions.Add(evaluator.EventEvaluated.Subscribe(EvaluationChangeForSpeedUpNoteCalculations));
    }

    public void StartTimer()
    {
        if (!controlsVisible)
            return;

        timerOn = true;
    }

    public void StopTimer()
    {
        timerOn = false;
        timeElapsed = 0;
    }

    public void ResetTimer()
    {
        // Restarts the countdown without disarming it.
        timeElapsed = 0;
    }

    public void SwitchControls()
    {
        // Flips visibility and starts the slide in that direction: toward fade 1 when the panel
        // becomes visible and toward 0 otherwise.
        controlsVisible = !controlsVisible;

        toggleStatusFadeSpeed = controlsVisible ? MovementSpeed : -MovementSpeed;

        MainGameplayController.Instance.PracticeModeControlsAreOffset(controlsVisible);

        // Rotate arrow button
        var rot = SwitchButton.localRotation.eulerAngles;
        // Negating z mirrors the arrow, so two calls bring it back to the original angle.
        SwitchButton.localRotation = Quaternion.Euler(rot.x, rot.y, -rot.z);

        // The auto-hide countdown is armed only when the panel comes out.
        if (controlsVisible)
        {
            StartTimer();
            PianoSmallDividers.SetActive(false);
            PianoBigDividers.SetActive(true);
        }
        else
        {
            StopTimer();
            PianoSmallDividers.SetActive(true);
            PianoBigDividers.SetActive(false);
        }
    }

    private void HandleOnPlayStatusChanged(PlaybackState state)
    {
        // Keeps the play-time stopwatches running only while playback is Playing.
        UpdateMetricsTimers(state);
    }

    private void HandleOnSongRestarted()
    {
        // Don't reset playback speed, it should stay the same
        ResetLoopNoteCounters();
    }

    // This is used to implement auto speed up when user is successfully playing
    private void HandleLoopRestart(TimeSpan newStartTime)
    {
        IncrementPlaybackSpeed();
    }

    /// <summary>
    /// Turns the loop's correct ratio into a new slider value. Example with auto speed-up on, at
    /// 1.0x: 10/10 gives 1.05, written as slider 0.8; 5/10 gives 0.95. Nothing here calls
    /// SetPlaybackSpeed directly.
    /// </summary>
    private void IncrementPlaybackSpeed()
    {
        // Avoid division by 0
        if (numTotalEventsInLoop == 0)
        {
            // No events were counted, so there is no ratio and the counters are already zero.
            return;
        }

        // Skip change if no feedback mode is active
        if (GameplaySettings.Instance.NoFeedbackToUser)
        {
            ResetLoopNoteCounters();
            return;
        }

        // Skip change if auto speed up is disabled and practice mode improvements is not set
        if (!AutoSpeederToggle.ToggledOn && !RemoteKnobs.Karaoke.PracticeModeImprovements)
        {
            ResetLoopNoteCounters();
            return;
        }

        var audioTrack = ExerciseAudioTrack.Instance;

        var newSpeed = (float)audioTrack.PlaybackSpeed;
        float correctPercentage = (float)numCorrectlyPlayedEventsInLoop / (float)numTotalEventsInLoop;

        var slowDown = correctPercentage < AutoSlowDownThreshold;
        var speedUp = correctPercentage > AutoSpeedUpThreshold;

        // Green whenever the ratio passes the speed-up threshold, even when the speed can't rise
        // further.
        Color messageColor = speedUp ? ColorSwatch.Green : ColorSwatch.Grey6;
        string message;

        if (!AutoSpeederToggle.ToggledOn)
        {
            // If not toggled on, do not change speed accordingly
            message = CorrectRatioMessage;
        }
        else if (slowDown)
        {
            // There is no lower bound here; 0.25 - 0.05 = 0.2 is clamped back to 0.25 below.
            newSpeed -= autoSpeedUpIncrease;
            message = AutoSlowDownMessage;
        }
        else if (speedUp && newSpeed < HighestPlaybackSpeed)
        {
            newSpeed += autoSpeedUpIncrease;
            message = AutoSpeedUpMessage;
        }
        else
        {
            message = SameSpeedMessage;
        }

        message = string.Format(message, numCorrectlyPlayedEventsInLoop, numTotalEventsInLoop);

        UIHelpers.StopAndStartTween(messageColor, .5f);

        // Show popup before actually any value is set, because SetPlaybackSpeed
        // also changes popup level of playback speed
        if (GameplayStatusNotifierController.NotifierUI != null)
        {
            GameplayStatusNotifierController.NotifierUI.ShowPopup(message, messageColor);
        }

        // Clamp auto speedup to 0.25– 1.25
        // Prolonged use of the feature can cause the value to overshoot the clamping (by a negligible amount)
        newSpeed = Mathf.Clamp(newSpeed, SlowestPlaybackSpeed, HighestPlaybackSpeed);

        // Only the slider is written; the counters are then cleared for the next loop.
        TempoSlider.value = SpeedToSliderValue(newSpeed);
        ResetLoopNoteCounters();
    }

    public void OnTempoSliderClickRelease()
    {
        SoundEffects.Play(SoundEffects.Buttons.BUTTON_CLICK, 1f, false);
    }

    /// <summary>
    /// The default false lets these methods act both as switch listeners and as direct reset calls.
    /// </summary>
    private void OnMetronomeToggled(bool enabled = false)
    {
        SetMetronomeEnabled(enabled);
    }

    private void OnMuteSongToggled(bool enabled = false)
    {
        SetMuteEnabled(enabled);
    }

    private void OnGuitarSynthToggled(bool enabled = false)
    {
        SetGuitarSynthEnabled(enabled);
    }

    private void SubscribeControlCallbacks()
    {
        MetronomeToggle.OnValueChanged.AddListener(OnMetronomeToggled);
        MuteToggle.OnValueChanged.AddListener(OnMuteSongToggled);
        GuitarSynthToggle.OnValueChanged.AddListener(OnGuitarSynthToggled);
        // onChange takes a parameterless handler, which reads ToggledOn itself.
        this.AutoSpeederToggle.onChange.Add(OnAutoSpeederToggled);
    }

    private void UnsubscribeSubscribeControlCallbacks()
    {
        // RemoveAllListeners drops every runtime listener on these switches, not only the ones
        // added above; listeners set in the inspector are kept.
        MetronomeToggle.OnValueChanged.RemoveAllListeners();
        MuteToggle.OnValueChanged.RemoveAllListeners();
        GuitarSynthToggle.OnValueChanged.RemoveAllListeners();
        this.AutoSpeederToggle.onChange.Remove(OnAutoSpeederToggled);
    }

    private void ResetLoopNoteCounters()
    {
        numTotalEventsInLoop = 0;
        numCorrectlyPlayedEventsInLoop = 0;
    }

    /// <summary>
    /// Counts an evaluated event toward the loop ratio and the session stats only when feedback is
    /// on, the panel is active, the mode isn't RolloutTest and the event isn't a meta event.
    /// </summary>
    private void EvaluationChangeForSpeedUpNoteCalculations(EventSuccessAndTiming playedPartial)
    {
        // Skip change if no feedback mode is active
        if (GameplaySettings.Instance.NoFeedbackToUser)
            return;

        // Skip change if the controls are not active
        if (!this.gameObject.activeSelf)
            return;

        // Don't record result when this tweak is being tested
        if (playedPartial.EvaluationMode == EvaluationMode.RolloutTest)
            return;

        if (playedPartial.Event.Type.IsMetaEvent())
            return;

        // Only record events while loop is in a valid area
        var musicPlayer = ExerciseAudioTrack.Instance;

        var loopStartTime = TimeSpan.Zero;
        var loopEndTime = TimeSpan.MaxValue;

        if (musicPlayer.Loop)
        {
            // The start is pulled 20 ms earlier so an event timed just before the loop start still
            // counts. With looping off, the window covers every time.
            loopStartTime = musicPlayer.LoopStartTime - TimeSpan.FromMilliseconds(20);
            loopEndTime = musicPlayer.LoopEndTime;
        }

        var position = playedPartial.Event.Time.Start;
        if (loopStartTime <= position && position <= loopEndTime)
        {
            eventStats.AddEvent(playedPartial);
            if (playedPartial.Success)
            {
                // Success and total are counted together, so the correct count never exceeds the
                // total.
                numCorrectlyPlayedEventsInLoop++;
            }
            numTotalEventsInLoop++;
        }
    }

    private void OnAutoSpeederToggled() {
        // The toggle's state has already changed when this runs, so ToggledOn holds the new value.
        SetAutoSpeederEnabled(AutoSpeederToggle.ToggledOn);
    }

    public void SetMetronomeEnabled(bool enabled)
    {
        if (trackSynthesizers != null)
        {
            var synth = trackSynthesizers.MetronomeTrackSynthesizer;
            if (synth != null)
            {
                synth.DoPlay = enabled;
            }
        }

        // Tracked on every call, including the resets on entering or leaving practice mode.
        Analytics.Track("Practice Mode Metronome", null, true, false);
    }

    private void SetGuitarSynthEnabled(bool enabled)
    {
        if (trackSynthesizers != null)
        {
            var synth = trackSynthesizers.ExerciseTrackSynthesizer;
            if (synth != null)
            {
                synth.DoPlay = enabled;
            }
        }

        Analytics.Track("Practice Mode Play For Me", null, true, false);
    }

    private void SetMuteEnabled(bool muted)
    {
        var audioTrack = ExerciseAudioTrack.Instance;

        if (audioTrack != null)
        {
            audioTrack.Mute = muted;
        }

        // When the track has no audio loaded, muting also disables the exercise synthesizer and
        // unmuting enables it.
        if (!audioTrack.HasAudioTrackLoaded())
        {
            if (trackSynthesizers != null)
            {
                trackSynthesizers.SetExerciseTrackSynthesizerEnabled(!muted);
            }
        }

        Analytics.Track("Practice Mode Mute Song", null, true, false);
    }

    private static float SpeedToSliderValue(float speed)
    {
        // Example: 1.0 → (1.0 - 0.25) / 1.0 = 0.75; 0.5 → 0.25; 0.99 → 0.74.
        return (speed - SlowestPlaybackSpeed) / (HighestPlaybackSpeed - SlowestPlaybackSpeed);
    }

    private static float SliderValueToSpeed(float sliderValue)
    {
        // Inverse of SpeedToSliderValue: 0.75 → 1.0 and 0.8 → 1.05.
        return sliderValue * (HighestPlaybackSpeed - SlowestPlaybackSpeed) + SlowestPlaybackSpeed;
    }

    private void SetAutoSpeederEnabled(bool enabled)
    {

        // This could otherwise be called when shutting down the game
        if (!MainGameplayController.Instance.InPracticeMode)
            return;

        // The stopwatch state is refreshed so that autoSpeedUpTime starts or stops with the new
        // toggle value.
        UpdateMetricsTimers();

        // Clearing the counters keeps events counted under the old setting out of the next
        // decision.
        autoSpeedUpIncrease = enabled ? AutoSpeedUpIncreaseDefault : 0;
        ResetLoopNoteCounters();

        // If turning auto speedup on AND the tempo is currently above 99,
        // then set tempo to 50% first - it will be incremented from there
        if (enabled && TempoSlider.value >= SpeedToSliderValue(0.99f))
        {
            TempoSlider.value = SpeedToSliderValue(0.5f);
        }
    }

    private float SetPlaybackSpeed(float speed)
    {
        // Bullet time is banked first, because UpdateCurrentBulletTime divides by the track's
        // current speed and must use the old one.
        UpdateCurrentBulletTime();

        // Example: 0.99 and 1.02 snap to 1.0, while 1.05 is kept.
        if (Math.Abs(speed - 1f) < SnapToDefaultSpeedThreshold)
        {
            speed = 1f;
        }

        var audioTrack = ExerciseAudioTrack.Instance;
        if (audioTrack != null)
        {
            audioTrack.SetPlaybackSpeed(speed);

            // Return the actual set speed
            return (float)audioTrack.PlaybackSpeed;
        }

        return speed;
    }

    public void OnTempoSliderValueChanged()
    {
        // Playback speed logic:
        // The slider UI uses values between 0 and 1.
        // These values are linearly mapped so that:
        //   0 -> SlowestPlaySpeed (min playback speed)
        //   1 -> HighestPlaySpeed (max playback speed)

        // NOTE: Also, this method updates currentPlaybackSpeed which is static.
        // Make sure it is always an accurate image of the current value.
        var sliderValue = TempoSlider.value;

        // Example: slider 0.74 gives 0.99, which snaps to 1.0 and shows "100%". The 0.01 gap is
        // below 0.02, so the slider stays at 0.74.
        currentPlaybackSpeed = SliderValueToSpeed(sliderValue);
        var actualSpeed = SetPlaybackSpeed(currentPlaybackSpeed);

        TempoSliderLabel.text = (actualSpeed * 100).ToString("0") + "%";

        // Don't update the slider's visual position if the new value is only a hair different.
        if (Math.Abs(actualSpeed - currentPlaybackSpeed) > 0.02f)
        {
            // Moves the slider to the speed the track actually accepted when that differs
            // noticeably from the request.
            TempoSlider.value = SpeedToSliderValue(actualSpeed);
        }
    }

#region Practice Mode Metrics

    private void ResetMetrics()
    {
        totalTime.Reset();
        // Only totalTime runs right away; the other stopwatches wait for UpdateMetricsTimers.
        totalTime.Start();
        totalPlayTime.Reset();
        autoSpeedUpTime.Reset();
        bulletTime.Reset();
        bulletTimeSeconds = 0;
        songId = MainGameplayController.Instance.SongData.SongId;
        songType = MainGameplayController.Instance.SongData.Type;
        var mission = MissionsController.CurrentMission;
        // A running mission's category is preferred over the song's own category.
        songCategory = mission != null ? mission.Category : MainGameplayController.Instance.SongData.Category;
        parts = MainGameplayController.Instance.LoadedPartIds;
    }

    private void UpdateMetricsTimers(PlaybackState state)
    {
        if (state == PlaybackState.Playing)
        {
            totalPlayTime.Start();
            bulletTime.Start();
            // autoSpeedUpTime follows the toggle each time playback status or the auto speed-up
            // setting changes.
            if (AutoSpeederToggle.ToggledOn) autoSpeedUpTime.Start(); else autoSpeedUpTime.Stop();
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
        UpdateMetricsTimers(MainGameplayController.Instance.PlaybackState);
    }

    private void SendMetrics()
    {
        if (MainGameplayController.Instance.InImportPreviewMode)
            return;

        // Banks any pending bullet time before it is read below.
        UpdateCurrentBulletTime();

        var currentSeconds = (long)totalPlayTime.Elapsed.TotalSeconds;

        var practiceSongInfo = new MetricsPayload(false);
        practiceSongInfo.AddLong("total", (long)totalTime.Elapsed.TotalSeconds);
        // Current Unix seconds from the server clock minus the seconds played, which places the
        // value that much before now; e.g. 1000 and 120 played give 880.
        practiceSongInfo.AddLong("time", (long)(ServerClock.UtcNow() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds - currentSeconds);
        practiceSongInfo.AddLong("duration", currentSeconds);
        practiceSongInfo.AddLong("bullet", bulletTimeSeconds);
        practiceSongInfo.AddLong("auto_speed_up", (long)autoSpeedUpTime.Elapsed.TotalSeconds);
        practiceSongInfo.AddString("sid", songId);
        practiceSongInfo.AddInt("type", (int)songType);
        practiceSongInfo.AddString("category", songCategory);
        practiceSongInfo.AddIntArray("parts", parts);
        practiceSongInfo.AddInt("notesEvaluated", eventStats.EvaluatedSingleNoteCount);
        practiceSongInfo.AddInt("notesGreen", eventStats.SuccessfulSingleNoteCount);
        practiceSongInfo.AddInt("chordsEvaluated", eventStats.EvaluatedStrummingChordCount);
        practiceSongInfo.AddInt("chordsGreen", eventStats.SuccessfulStrummingChordCount);
        practiceSongInfo.AddDictionary("chordsGreenPerKind", eventStats.SuccessfulStrummingChordCountByName);
        practiceSongInfo.AddString("fromMenu", SessionMetrics.GetMenuPlayedFrom());

        SessionMetrics.QueueEvent("PracticeMode", practiceSongInfo);
    }

    private void UpdateCurrentBulletTime()
    {
        var audioTrack = ExerciseAudioTrack.Instance;
        if (audioTrack == null)
        {
            return;
        }

        // Divides the running span by the speed capped at 1 to get song time. For example, 30 s at
        // 0.5x adds 60 and 30 s at 1.25x adds 30. The fraction of each span is dropped by the int
        // cast.
        if (bulletTime.Elapsed.TotalSeconds > 0)
        {
            // We slow down song playing (See ExerciseAudioTrack's SetPlaybackSpeed method);
            // thus we have to remove the speeding-up effect here also.
            var speed = Mathf.Min((float)audioTrack.PlaybackSpeed, 1f);
            var elapsedTime = (float)bulletTime.Elapsed.TotalSeconds / speed;

            bulletTimeSeconds += (int)elapsedTime;

            // Restarted so the next call measures only the span since this one.
            bulletTime.Reset();
            bulletTime.Start();
        }
    }

#endregion // Practice Mode Metrics

#region Piano Setup

    private void SetupPianoControls(bool activatePianoControls)
    {
        // PianoContent is toggled only when its state differs from the request.
        var needsRebuild = activatePianoControls != PianoContent.activeSelf;

        if (needsRebuild)
        {
            PianoContent.SetActive(activatePianoControls);
        }

        if (activatePianoControls)
        {
            // Without piano controls the panel keeps the default size set in OnEnable.
            MathUtils.SetAllSizesDelta(BackgroundRectTrans, PianoPracticeModeSize);
            SetupHandButtons(GetCurrentlyLoadedStaffIndex());
        }
    }

    private void SetupHandButtons(int? loadedStaffIndex)
    {
        // The hand whose staff id equals the loaded index is shown as disabled; null shows both
        // hands as enabled. For example, index 1 shows left enabled and right disabled.
        var showLeft = loadedStaffIndex != LeftHandStaffId || loadedStaffIndex == null;
        var showRight = loadedStaffIndex != RightHandStaffId || loadedStaffIndex == null;

        LeftHandEnabled.SetActive(showLeft);
        LeftHandDisabled.SetActive(!showLeft);
        LeftHandText.color = showLeft ? Color.white : PianoHandDiableColor;

        RightHandEnabled.SetActive(showRight);
        RightHandDisabled.SetActive(!showRight);
        RightHandText.color = showRight ? Color.white : PianoHandDiableColor;
    }

    // Null means both hands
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

    private void ToggleHand(int handStaffIndex)
    {
        var currentStaffIndex = GetCurrentlyLoadedStaffIndex();
        // Choosing the hand that is already loaded clears the selection to null (both hands);
        // otherwise that hand is selected. Examples: null → 0, 0 → null, 1 → 0.
        var selectStaffIndex = currentStaffIndex != handStaffIndex || currentStaffIndex == null ? (int?)handStaffIndex : null;
        SetCurrentStaffIndex(selectStaffIndex);
        // The buttons are refreshed from the chosen index rather than read back from the
        // controller.
        SetupHandButtons(selectStaffIndex);
    }

    public void ToggleLeftHand() {
        ToggleHand(LeftHandStaffId);
    }

    public void ToggleRightHand () {
        ToggleHand(RightHandStaffId);
    }

#endregion // Piano
}
