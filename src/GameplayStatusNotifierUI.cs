/*
 * Shows gameplay status pop-ups about audio problems, tuning and device changes, and decides each
 * frame which warning, if any, to raise. Awake and the platform audio events recompute whether a
 * built-in mic is in use with a loud built-in output, while Initialize subscribes to evaluation
 * results and tuner visits. Update tracks whether the player has been heard, auto-closes pop-ups
 * after their time runs out, then runs the tuner check or the in-play checks. Each check sets
 * LastNotification before calling SetPopup, because SetPopup picks the colour and button from it
 * and OnPopupButtonPress routes the button press by it. Per-session counters cap how often each
 * warning appears, and Reset clears them.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Drasaren;
using Drasaren.WelEvaluator;
using UniRx;
using UnityEngine;
using UnityEngine.Rendering;
using Zenject;

public class GameplayStatusNotifierUI : MonoBehaviour
{
	/// <summary>
	/// Alpha forced onto every pop-up colour in ShowPopup, overriding the 255 that the colour
	/// fields carry.
	/// </summary>
	private const byte PopupColorAlpha = 222;

	public delegate void DisplayMixerNotification();

	/// <summary>
	/// Raised by the pop-up button for an AudioFeedback notification. The empty default delegate
	/// lets it be invoked with no subscribers.
	/// </summary>
	public static event DisplayMixerNotification DisplayMixer = delegate { };

	/// <summary>
	/// Raised with true when a pop-up is shown and with false when it is closed.
	/// </summary>
	public static event Action<bool> OnDisplayingPopup = delegate { };

	public PopupInfo popupInfo;

	/// <summary>
	/// Static, so the latest status is shared by every instance. It selects the pop-up's visibility
	/// time, colour, button and button action.
	/// </summary>
	public static GamplayStatus LastNotification { get; private set; }

	private PlayerAudioLevel playerAudioLevel;
	/// <summary>
	/// Recomputed each Update: 10 s for NoMic, CannotHear and ClippingSignal, and 5 s for every
	/// other status.
	/// </summary>
	private float popupVisibilityTimeSeconds = 5f;
	public string playIconName;
	public string pauseIconName;
	public string restartIconName;
	public int successfulEvents;
	public bool tunerNotified;
	/// <summary>
	/// Time the latest pop-up was shown. It drives auto-close and gives a 1 s grace period before
	/// CheckMicVolume may close the can't-hear pop-up.
	/// </summary>
	private float _lastTimePopupVisible;
	/// <summary>
	/// Id of the last can't-hear pop-up, so only that pop-up is closed once the player is heard.
	/// Stays -1 until one is shown.
	/// </summary>
	private int gameCantHearYouPopupId = -1;
	private float lastTimeOutOfTuneWarningGiven;
	/// <summary>
	/// Null until an event with more than one pitched string is evaluated. CheckMicVolume waits 8 s
	/// after such an event before the low tuned-volume hint can fire.
	/// </summary>
	private float? lastTimeEvaluatedNonSingleNoteEvent;
	private int gameCantHearYouNotificationsPlayedCount;
	private int backgroudMusicTooLoudNotificationsShownCount;
	private int micInputClippingNotificationsShownCount;
	private int backingTrackVolumeTooHighByHardwareNotificationsCount;
	private int plugInElectricGuitarNotificationsCount;
	private int detuningNotificationsCount;

	private Color32 popupRedColor = new Color32(197, 67, 73, 255);
	private Color32 popupOrangeColor = new Color32(205, 103, 80, 255);
	private Color32 popupGrayColor = new Color32(44, 52, 58, 255);

	private readonly UniRx.CompositeDisposable evaluationSubscriptions = new UniRx.CompositeDisposable();

	/// <summary>
	/// Incremented by each ShowPopup, so callers can tell whether the pop-up they opened is still
	/// the one showing.
	/// </summary>
	private int currentPopupId;
	private bool tuningMode;
	private bool practiceMode;
	private bool heardAnything;
	private bool tunerHeardAnything;
	private float timeAwakeTuner;
	private float timeAwake;
	private float lastTimeVisitedTuner;
	private bool midiNotePlayed;
    private bool usingAudioInput;

    /// <summary>
    /// The canvas is fetched only by the setter, so the getter returns 0 until a value has been set
    /// on an object that has a Canvas.
    /// </summary>
    public int SortingOrder
    {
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

    private Canvas canvas;

    /// <summary>
    /// Checks the audio setup once, then rechecks whenever the platform inputs, outputs or output
    /// volume change. OnDestroy removes these same handlers.
    /// </summary>
    private void Awake ()
	{
        CheckMobileUserAudioSetup();

        var audio = PlatformAudioManager.Instance;
		if (audio != null)
		{
			audio.OutputVolumeChanged += HandleOutputVolumeChanged;
			audio.OutputsChanged += HandleOutputsChanged;
			audio.InputsChanged += HandleInputsChanged;
		}
	}

	/// <summary>
	/// Called through Zenject injection. Successful evaluations increase successfulEvents and close
	/// any can't-hear pop-up, and multi-string events stamp lastTimeEvaluatedNonSingleNoteEvent.
	/// Tuner activation stamps lastTimeVisitedTuner, which ShouldCheckTuning reads. The first two
	/// subscriptions are disposed in OnDestroy, while the input-type subscription is tied to this
	/// object.
	/// </summary>
	[Inject]
	public void Initialize(
		PlayerAudioLevel playerAudioLevel,
		IGameplayServices evaluation,
		IObservable<UserInputType> userInputType)
	{
		this.playerAudioLevel = playerAudioLevel;

		evaluation.MainGameplayEvaluator.SelectAndSwitchWhereNotNull(e => e.EventEvaluated)
			.Subscribe(success =>
			{
				if (success.Success)
				{
					successfulEvents++;
					CloseCannotHearPopup();
				}

				if (success.Event.GetPitchedStringCount() > 1)
				{
					lastTimeEvaluatedNonSingleNoteEvent = Time.realtimeSinceStartup;
				}
			})
			.AddTo(evaluationSubscriptions);

		evaluation.ActiveTuner.Subscribe(tuner =>
		{
			if (tuner != null)
			{
				lastTimeVisitedTuner = Time.realtimeSinceStartup;
			}
		}).AddTo(evaluationSubscriptions);

		userInputType.Subscribe(type => usingAudioInput = type == UserInputType.Audio).AddTo(this);
    }

	/// <summary>
	/// Only counts MIDI notes when the instrument is piano. The flag lets CheckMicVolume treat the
	/// player as heard.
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

		var audio = PlatformAudioManager.Instance;
		if (audio != null)
		{
			audio.OutputVolumeChanged -= HandleOutputVolumeChanged;
			audio.OutputsChanged -= HandleOutputsChanged;
			audio.InputsChanged -= HandleInputsChanged;
		}
	}

    /// <summary>
    /// Each flag is rewritten only when its port list exists and starts with a known type, so an
    /// Unknown list keeps the previous value. The headphone alert needs a built-in mic, a built-in
    /// receiver or speaker, and an output volume of at least 0.87. For example, volume 0.9 through
    /// the speaker with the built-in mic gives true.
    /// </summary>
    private void CheckMobileUserAudioSetup()
    {
        var audio = PlatformAudioManager.Instance;
        if (audio == null || audio.Inputs == null || audio.Outputs == null)
        {
            return;
        }

        var inputs = audio.Inputs;
        if (inputs.Count > 0 && inputs[0] != PlatformAudioManager.InputPortType.Unknown)
        {
            mobileUsingBuiltInMic = false; 
            for (var i = 0; i < inputs.Count; i++)
            {
                Debug.Log("Hardware input " + i + ": " + inputs[i]);
                if (inputs[i] == PlatformAudioManager.InputPortType.BuiltInMic)
                {
                    mobileUsingBuiltInMic = true;
                }
            }

            Debug.Log(" -> mobileUsingBuiltInMic = " + mobileUsingBuiltInMic);
        }

        var outputs = audio.Outputs;
        if (outputs.Count > 0 && outputs[0] != PlatformAudioManager.OutputPortType.Unknown)
        {
            mobileUsingBuiltInOutput = false;
            for (var i = 0; i < outputs.Count; i++)
            {
                Debug.Log("Hardware output " + i + ": " + outputs[i]);
                if (outputs[i] == PlatformAudioManager.OutputPortType.BuiltInReceiver || outputs[i] == PlatformAudioManager.OutputPortType.BuiltInSpeaker)
                {
                    mobileUsingBuiltInOutput = true;
                }
            }

            Debug.Log(" -> mobileUsingBuiltInOutput = " + mobileUsingBuiltInOutput);
        }

        // A null mic flag counts as not built-in, so the alert is cleared and the volume is never
        // checked.
        if (!(mobileUsingBuiltInMic ?? false))
        {
            shouldAlertUserToUseHeadphones = false;
            return;
        }

        var outputTooLoud = audio.OutputVolume >= 0.87;
        shouldAlertUserToUseHeadphones = (mobileUsingBuiltInOutput ?? false) && outputTooLoud;

        Debug.Log("Mobile audio setup: using built-in output = " + mobileUsingBuiltInOutput +
            ", output volume too high " + outputTooLoud +
            ", volume = " + audio.OutputVolume +
            ". Should alert user to use headphones = " + shouldAlertUserToUseHeadphones);
    }

    /// <summary>
    /// Closes any visible pop-up, then restarts session state so the warning caps and heard flags
    /// apply afresh to the new run.
    /// </summary>
    public void OnSongRestarted()
    {
        if (IsCurrentlyShowingPopup())
        {
            ClosePopup();
        }
        Reset();
    }

    /// <summary>
    /// Hides the pop-up object directly rather than through ClosePopup, so no
    /// OnDisplayingPopup(false) is raised here.
    /// </summary>
    void OnEnable()
    {
        popupInfo.gameObject.SetActive(false);
        Reset();
    }

    /// <summary>
    /// Restamping timeAwake means heardAnything only becomes true for sound heard after this call.
    /// </summary>
    private void Reset()
    {
        LastNotification = GamplayStatus.None;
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

    /// <summary>
    /// Restores the background multiplier colour, as ClosePopup does after a pop-up closes.
    /// </summary>
    public void UpdateBGColor()
    {
        BackgroundSceneCameraController backgroundSceneCameraController =
            FindObjectOfType<BackgroundSceneCameraController>();
        backgroundSceneCameraController.multiplierColorChanger.UpdateColor();
    }

    private void Update()
    {
        // "heardAnything" defines if the game has demonstrational evidence that it can hear user.
        {
            // Heard times are compared with when this session and tuner mode began, so sound from
            // before those points does not count.
            if (playerAudioLevel.LastTimeReallyHeardSomething > timeAwake)
            {
                heardAnything = true;
            }

            if (tuningMode && playerAudioLevel.LastTimeReallyHeardSomething > timeAwakeTuner)
            {
                tunerHeardAnything = true;
            }
        }

        switch (LastNotification)
        {
            case GamplayStatus.NoMic:
            case GamplayStatus.CannotHear:
            case GamplayStatus.ClippingSignal:
                popupVisibilityTimeSeconds = 10f;
                break;
            default:
                popupVisibilityTimeSeconds = 5f;
                break;
        }

        // Check if there have been no status for too long.
        if (IsCurrentlyShowingPopup() &&
            Time.realtimeSinceStartup > _lastTimePopupVisible + popupVisibilityTimeSeconds)
        {
            // In tuner mode a CannotHear pop-up stays up past its time, and TunerMicVolume closes
            // it once the tuner hears something.
            if (!tuningMode || LastNotification != GamplayStatus.CannotHear)
            {
                ClosePopup();
            }
        }

        // Auto-close above runs even outside gameplay, but the checks below need a controller,
        // user feedback enabled and an exercise song.
        if (MainGameplayController.Instance == null)
        {
            return;
        }

        if (AdLessonController.Instance.NoFeedbackToUser)
        {
            return;
        }

        var exercise = LanleTor.Instance.GetExerciseSong();

        if (exercise == null)
        {
            return;
        }

        // In-play mic checks run only while the exercise track is playing, so a paused song raises
        // no can't-hear warnings.
        if (tuningMode)
        {
            TunerMicVolume();
        }
        else
        {
            var playbackState =
                LanleTor.Instance.GetExerciseAudioTrack().PlaybackState;
            var isPlaying = playbackState == PlaybackState.Playing;

            if (isPlaying)
            {
                CheckMicVolume(exercise);
            }
        }
    }

    /// <summary>
    /// Restarts the tuner's 20 s hearing window, allows one new tuner warning and closes any open
    /// pop-up.
    /// </summary>
    public void SetTuningMode(bool set)
    {
        tuningMode = set;
        tunerHeardAnything = false;
        tunerNotified = false;
        timeAwakeTuner = Time.realtimeSinceStartup;
        ClosePopup();
    }

    /// <summary>
    /// While practice mode is on, ShowPopup leaves the background colour unfaded.
    /// </summary>
    public void SetPracticeMode(bool set)
    {
        practiceMode = set;
    }

    public int ShowPopup(string text, Color32 color)
    {
        return ShowPopup(text, color, null);
    }

    /// <summary>
    /// Bumps the id, shows the pop-up with the forced alpha and records the time it appeared.
    /// Outside tuner and practice modes it also fades the background multiplier colour to gray,
    /// which ClosePopup later restores. Returns the new id for use with IsPopUpShowing.
    /// </summary>
    public int ShowPopup(string text, Color32 color, string button)
    {
        currentPopupId++;

        color.a = PopupColorAlpha;

        popupInfo.SetButton(button);
        popupInfo.SetColor(color);
        popupInfo.SetLabel(text);

        _lastTimePopupVisible = Time.realtimeSinceStartup;
        popupInfo.ShowPopup();
        OnDisplayingPopup(true);

        if (!tuningMode && !practiceMode)
        {
            BackgroundSceneCameraController backgroundSceneCameraController =
                FindObjectOfType<BackgroundSceneCameraController>();

            if (backgroundSceneCameraController != null)
            {
                backgroundSceneCameraController.multiplierColorChanger.BeginFade(Color.gray);
            }
        }

        return currentPopupId;
    }

    /// <summary>
    /// Pauses play if it is running, then opens the screen that matches LastNotification. Statuses
    /// without a case just close the pop-up.
    /// </summary>
    public void OnPopupButtonPress()
    {
        if (SingletonBehaviour<MainGameplayController>.Instance.IsPlaying())
        {
            SingletonBehaviour<MainGameplayController>.Instance.TogglePause();
        }

        switch (LastNotification)
        {
            case GamplayStatus.NoMic:
            case GamplayStatus.CannotHear:
                TroubleshootMenu<TroubleshootInputMenu>.Show();
                break;
            case GamplayStatus.DeviceChange:
                SimpleMenuPage<AudioSetupMenuPage>.Show();
                break;
            case GamplayStatus.ClippingSignal:
                TroubleshootMenu<TroubleshootClippingMenu>.Show();
                break;
            case GamplayStatus.NotInTune:
                SingletonBehaviour<MainGameplayController>.Instance.OpenTuner(false);
                break;
            case GamplayStatus.AudioFeedback:
                DisplayMixer();
                break;
        }

        ClosePopup();
    }

    /// <summary>
    /// Colour and button come from LastNotification, so callers must set it first. Returns 0 while
    /// the object is inactive, and no shown pop-up receives that id because ids start at 1.
    /// </summary>
    public int SetPopup(string text)
    {
        if (!gameObject.activeSelf)
        {
            return 0;
        }

        Color32 color;
        string button;

        switch (LastNotification)
        {
            case GamplayStatus.NoMic:
            case GamplayStatus.CannotHear:
            case GamplayStatus.ClippingSignal:
                color = popupRedColor;
                button = "Troubleshoot";
                break;
            case GamplayStatus.NotInTune:
                color = popupOrangeColor;
                button = "Tuner";
                break;
            case GamplayStatus.DeviceChange:
                color = popupGrayColor;
                button = "Audio Setup";
                break;
            case GamplayStatus.BacktrackTooLoud:
            case GamplayStatus.BacktrackTooLoudByHardware:
                color = popupOrangeColor;
                button = null;
                break;
            case GamplayStatus.AudioFeedback:
                color = popupRedColor;
                button = "Adjust Audio";
                break;
            default:
                color = popupGrayColor;
                button = null;
                break;
        }

        return ShowPopup(text, color, button);
    }

    public void DeviceChange(string name)
    {
        LastNotification = GamplayStatus.DeviceChange;
        SetPopup(name);
    }

    /// <summary>
    /// Does nothing when no pop-up is showing, so OnDisplayingPopup(false) fires only for an open
    /// one. In tuner mode the background colour is left untouched, as ShowPopup never fades it
    /// there.
    /// </summary>
    public void ClosePopup(bool immediately = false)
    {
        if (IsCurrentlyShowingPopup())
        {
            popupInfo.HidePopup(immediately);
            OnDisplayingPopup(false);

            if (!tuningMode)
            {
                BackgroundSceneCameraController backgroundSceneCameraController =
                    FindObjectOfType<BackgroundSceneCameraController>();

                if (backgroundSceneCameraController != null)
                {
                    backgroundSceneCameraController.multiplierColorChanger.UpdateColor();
                }
            }
        }
    }

    public bool IsCurrentlyShowingPopup()
    {
        return popupInfo.ShowingPopup;
    }

    /// <summary>
    /// True only if popID belongs to the latest pop-up and that pop-up is still visible. An older
    /// id returns false even while a newer pop-up is showing.
    /// </summary>
    public bool IsPopUpShowing(int popID)
    {
        return currentPopupId == popID && IsCurrentlyShowingPopup();
    }

    /// <summary>
    /// False for untunable instruments, while a pop-up shows, within 3 s of an out-of-tune warning,
    /// within 1200 s of a tuner visit, or after one detuning warning this session. The
    /// lastTimeVisitedTuner &gt; 0 test keeps the tuner-visit rule off before any visit.
    /// </summary>
    bool ShouldCheckTuning()
    {
        if (!ProfileManager.CurrentInstrument.IsTunable() || IsCurrentlyShowingPopup())
        {
            return false;
        }

        var timeNow = Time.realtimeSinceStartup;
        var warnedRecently = timeNow < (lastTimeOutOfTuneWarningGiven + 3f);
        var tunerCheckedRecently = timeNow < (lastTimeVisitedTuner + (60 * 20f)) && (lastTimeVisitedTuner > 0f);
        var detuningNotifying = detuningNotificationsCount >= 1;

        return !(warnedRecently || tunerCheckedRecently || detuningNotifying);
    }

    /// <summary>
    /// Walks string indices from 0 to Count-1, skipping missing keys, and warns on the first
    /// estimate whose magnitude exceeds 0.33. For example, -0.4 warns and 0.2 does not. Returns
    /// early if a pop-up is already showing.
    /// </summary>
    void HandleTuningEstimates(KeyedList<int, float> tuning)
    {
        for (int tuningGuitarString = 0; tuningGuitarString < tuning.Count; tuningGuitarString++)
        {
            if (IsCurrentlyShowingPopup())
            {
                return;
            }

            float value;
            if (!tuning.TryGetValue(tuningGuitarString, out value))
            {
                continue;
            }

            if (Mathf.Abs(value) > 0.33f)
            {
                LastNotification = GamplayStatus.NotInTune;
                string instrumentString = ProfileManager.CurrentInstrument.DisplayString().ToLower();
                var displayString = "Your " + instrumentString + " sounds slightly out of tune!";
                SetPopup(displayString);
                detuningNotificationsCount++;
                lastTimeOutOfTuneWarningGiven = Time.realtimeSinceStartup;
                break;
            }
        }
    }

    /// <summary>
    /// Closes the tuner's can't-hear pop-up once sound arrives. After 20 s in tuner mode with
    /// nothing heard, it shows one CannotHear pop-up, and tunerNotified blocks repeats until
    /// SetTuningMode runs again.
    /// </summary>
    void TunerMicVolume()
    {
        if (tunerHeardAnything && IsPopUpShowing(gameCantHearYouPopupId))
        {
            ClosePopup();
        }

        if (Time.realtimeSinceStartup - timeAwakeTuner > 20f && !tunerNotified && !tunerHeardAnything)
        {
            tunerNotified = true;
            SessionMetrics.QueueEvent("CannotHear");
            LastNotification = GamplayStatus.CannotHear;
            gameCantHearYouPopupId = SetPopup("Tuner hasn't heard you.");
        }
    }

    private void CloseCannotHearPopup()
    {
        if (IsPopUpShowing(gameCantHearYouPopupId))
        {
            ClosePopup();
        }
    }

    /// <summary>
    /// Sound within the last 0.1 s, or a MIDI note, closes the can't-hear pop-up, but only after
    /// that pop-up's first second. Then, when no pop-up shows and an event has ended, the first
    /// matching condition raises one warning, in this order: can't hear, clipping, background
    /// music, loud hardware output, octave mismatch, low tuned volume.
    /// </summary>
    private void CheckMicVolume(ExerciseSong exercise)
    {
        if (Time.realtimeSinceStartup - (playerAudioLevel.LastTimeReallyHeardSomething) < 0.1f || midiNotePlayed)
        {
            if (Time.realtimeSinceStartup - _lastTimePopupVisible > 1f)
            {
                CloseCannotHearPopup();
            }
        }

        var welEvaluator = exercise.GetWelEvaluator();
        var index = exercise.GetLastEndedEventIndex();

        if (IsCurrentlyShowingPopup() || index == -1 || welEvaluator == null)
        {
            return;
        }

        // True if no multi-string event has been evaluated yet, or the last one was more than 8 s
        // ago.
        var canDetectMicInput = !lastTimeEvaluatedNonSingleNoteEvent.HasValue ||
            (Time.realtimeSinceStartup - lastTimeEvaluatedNonSingleNoteEvent.Value > 8f);

        // Clipping counts only if it happened within the last 5 s, and a time of 0 or less never
        // counts.
        var micSignalClipped = playerAudioLevel.LastTimeReallySignalClipped() > 0 &&
            playerAudioLevel.LastTimeReallySignalClipped() > Time.realtimeSinceStartup - 5f;

        // Silence means nothing above the low level for 4 s. Background music means low-level
        // sound within the last 4 s but nothing above the high level, for example low 1 s ago and
        // high 6 s ago.
        var isMicInputInSilence = playerAudioLevel.LastTimeLow() < Time.realtimeSinceStartup - 4f;

        var isMicInputInBackgroundMusic =
            playerAudioLevel.LastTimeHigh() < Time.realtimeSinceStartup - 4f &&
            playerAudioLevel.LastTimeLow() > Time.realtimeSinceStartup - 4f;

        var likelyOctaveMismatch = welEvaluator.UserOctaveRelativeToCorrect;

        var ampSimulatorVolume = playerAudioLevel.AmpSimulatorVolume();

        // Requires an amp simulator volume strictly between 0 and 0.9, an electric guitar or
        // ukulele, a low tuned mic level within 1200 s, and both built-in flags true.
        var micInputVolumeLowWhileTuned = ampSimulatorVolume > 0f && ampSimulatorVolume < 0.9f && canDetectMicInput &&
            (ProfileManager.CurrentInstrument == Instrument.ElectricGuitar ||
             ProfileManager.CurrentInstrument == Instrument.Ukulele) &&
            playerAudioLevel.LastTunedInputMicLowLevelTime() > Time.realtimeSinceStartup - 20 * 60f &&
            (mobileUsingBuiltInMic ?? false) &&
            (mobileUsingBuiltInOutput ?? false);

        if ((!heardAnything || successfulEvents < 10) && isMicInputInSilence && usingAudioInput)
        {
            // Despite its name, this is true when the next event starts less than 5 s after the
            // current one. The last event never qualifies. At most two such warnings appear per
            // session.
            var longTimeBetweenEvents = index < exercise.GetExerciseEventCount() - 1 &&
                exercise[index + 1].Time.Start - exercise[index].Time.Start < TimeSpan.FromSeconds(5);
            if (longTimeBetweenEvents && gameCantHearYouNotificationsPlayedCount < 2)
            {
                gameCantHearYouNotificationsPlayedCount++;
                SessionMetrics.QueueEvent("CannotHear");
                LastNotification = GamplayStatus.CannotHear;

                // Fewer than 10 successes gives the stronger text. Otherwise the softer text, plus
                // a note to the evaluator, appears only if nothing was heard and successes are
                // under 20, for example 12 successes with nothing heard.
                if (successfulEvents < 10)
                {
                    gameCantHearYouPopupId = SetPopup("Privaren can't hear you play.");
                }
                else if (!heardAnything && successfulEvents < 20)
                {
                    gameCantHearYouPopupId = SetPopup("Privaren can barely hear you play.");
                    welEvaluator.InformEvaluatorThatPlayerAudioLevelIsLow();
                }
            }
        }
        else if (micSignalClipped && usingAudioInput)
        {
            // Shown at most once per session.
            if (micInputClippingNotificationsShownCount < 1)
            {
                micInputClippingNotificationsShownCount++;
                SessionMetrics.QueueEvent("MicClipping");
                LastNotification = GamplayStatus.ClippingSignal;

                SetPopup("Privaren has detected too loud sound.");
            }
        }
        else if (isMicInputInBackgroundMusic && usingAudioInput)
        {
            // Shown at most three times per session.
            if (backgroudMusicTooLoudNotificationsShownCount < 3)
            {
                backgroudMusicTooLoudNotificationsShownCount++;
                LastNotification = GamplayStatus.BacktrackTooLoud;
                SetPopup("Backtrack music sounds too loud. Consider headphones.");
                SessionMetrics.QueueEvent("BacktrackTooLoud");
            }
        }
        else if (shouldAlertUserToUseHeadphones && usingAudioInput)
        {
            // Cleared even once the cap is reached, so this branch fires again only after
            // CheckMobileUserAudioSetup sets the flag anew.
            shouldAlertUserToUseHeadphones = false;

            if (backingTrackVolumeTooHighByHardwareNotificationsCount < 3)
            {
                backingTrackVolumeTooHighByHardwareNotificationsCount++;
                LastNotification = GamplayStatus.BacktrackTooLoudByHardware;
                SetPopup("Output volume is too high, please\nlower the volume or use headphones");
            }
        }
        else if (likelyOctaveMismatch != null && likelyOctaveMismatch.Value != 0)
        {
            // Magnitudes outside 1 to 3 leave the string empty and show nothing. A negative value
            // asks for higher notes, a positive one for lower.
            var octaveString = string.Empty;

            switch (Math.Abs(likelyOctaveMismatch.Value))
            {
                case 1:
                    octaveString = "one octave";
                    break;
                case 2:
                    octaveString = "two octaves";
                    break;
                case 3:
                    octaveString = "three octaves";
                    break;
            }

            if (octaveString.Length > 0)
            {
                // A None status makes the pop-up gray with no button.
                LastNotification = GamplayStatus.None;
                if (likelyOctaveMismatch.Value < 0)
                {
                    SetPopup("Please play " + octaveString + " higher.");
                }
                else if (likelyOctaveMismatch.Value > 0)
                {
                    SetPopup("Please play " + octaveString + " lower.");
                }
            }
        }
        else if (micInputVolumeLowWhileTuned)
        {
            // Shown at most three times per session.
            if (plugInElectricGuitarNotificationsCount < 3)
            {
                plugInElectricGuitarNotificationsCount++;
                LastNotification = GamplayStatus.PlugInElectricGuitar;
                SetPopup("Guitar volume was low while tuning. If you play\nelectric guitar, please plug it in or use an amp.");
            }
        }
    }

    /// <summary>
    /// Shows a red pop-up with an "Adjust Audio" button, which raises DisplayMixer when pressed.
    /// </summary>
    public void DisplayFeedbackMessage()
    {
        LastNotification = GamplayStatus.AudioFeedback;
        SetPopup("Guitar audio was set to 0 due to feedback.");
    }

    /// <summary>
    /// Null until CheckMobileUserAudioSetup sees a known port list. Every reader treats null as
    /// false.
    /// </summary>
    private bool? mobileUsingBuiltInMic;
    private bool? mobileUsingBuiltInOutput;
    private bool shouldAlertUserToUseHeadphones;

    /// <summary>
    /// All three platform handlers ignore their argument and rerun the full setup check.
    /// </summary>
    void HandleInputsChanged(List<PlatformAudioManager.InputPortType> inputs)
    {
        CheckMobileUserAudioSetup();
    }

    void HandleOutputsChanged(List<PlatformAudioManager.OutputPortType> inputs)
    {
        CheckMobileUserAudioSetup();
    }

    void HandleOutputVolumeChanged(double value)
    {
        CheckMobileUserAudioSetup();
    }

    /// <summary>
    /// MidiDeviceChange and PlugInElectricGuitar fall to the default branches: gray, no button, 5 s
    /// visibility, and a button press that only closes the pop-up.
    /// </summary>
    public enum GamplayStatus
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
        AudioFeedback,
    }
}
