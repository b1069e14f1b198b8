/*
 * Drives a song progress slider and a pair of loop brackets (a min-max slider) over the backing
 * track, mapping track time to 0..1 slider fractions through the injected TimeRange. Each frame,
 * Update either makes the slider follow playback or, while the slider is pressed, seeks the track
 * to the slider. Bracket moves write the track's loop start or end, then read the loop back to
 * place the brackets, raise the static loop events and stretch the mastery window between them.
 * Update and the bracket handlers use the track and range that Initialize stores. While a bracket
 * is dragged, the static reactive properties hide the ball and show a loop marker for other views.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class SongTimeLineUI : MenuPage<SongTimeLineUI>
{
    private const float TimeLineHeight = 40.0f;
    private const float TimeLineHeightVoice = 20.0f;
    private const float SliderBallHeight = 60.0f;
    private const float SliderBallHeightVoice = 40.0f;

    public static event Action<TimeSpan> LoopStartTimeChanged;
    public static event Action<TimeSpan> LoopEndTimeChanged;

    public static readonly ReactiveProperty<bool> BallVisible = new ReactiveProperty<bool>(true);
    public static readonly ReactiveProperty<bool> LoopRangeMarkerVisible = new ReactiveProperty<bool>(false);
    public static readonly ReactiveProperty<TimeSpan> LoopRangeMarkerTime = new ReactiveProperty<TimeSpan>();

    public Slider Slider;
    public RectTransform MasteryModeWindow;

    [SerializeField] private Image timelineBackground;
    [SerializeField] private RectTransform timeLineRect;
    [SerializeField] private RectTransform fillRect;
    [SerializeField] private RectTransform fillRectVoice;
    [SerializeField] private RectTransform sliderBallImageRect;
    [SerializeField] private MinMaxSlider minMaxSlider;
    [SerializeField] private GameObject handleSliderArea;
    [SerializeField] private GameObject handImage;

    private Vector2 fillRectVoiceSizeDelta = new Vector2(40, 3);
    private ExerciseAudioTrack backingTrack;
    private bool timeSliderPressed;

    private TimeRange range;
    private TimeSpan positionOnBeginDrag;
    private bool loopStartPositionChanged;
    private bool wasPlaying;
    private bool isLoopBracketDragged;

    protected override void OnDestroy()
    {
        // Removes the handler added in Initialize; otherwise a static event would keep calling
        // into this destroyed page.
        MainGameplayController.OnPracticeModeEnabled -= HandlePracticeModeStatus;

        minMaxSlider.MinValueChanged.RemoveAllListeners();
        minMaxSlider.MaxValueChanged.RemoveAllListeners();

        base.OnDestroy();
    }

    protected override void Open()
    {
        base.Open();

        Setup();

        // The visuals are refreshed whenever either the mastery level or the auto flag changes,
        // once both have emitted; the level value itself is ignored.
        MasteryMode.LevelChanged
            .CombineLatest(MasteryMode.Auto, (l, a) => l)
            .Subscribe(l =>
            {
                UpdateMasteryModeVisuals();
            }).AddTo(this);
    }

    public static void Show(ExerciseData vExerciseData, Drasaren.WelEvaluator.WelEvaluator vWelEvaluator, TimeRange vRange,
        EvaluationInput vWaveEvaulationWrapper, ExerciseAudioTrack vBackingTrack)
    {
        CreateInstance(container =>
        {
            container.BindInstance(vExerciseData).AsSingle();
            container.BindInstance(vWelEvaluator).AsSingle();
            container.BindInstance(vWaveEvaulationWrapper).AsSingle();

            // This range binding applies only to the listed injection targets, not to other types
            // in the container.
            container.BindInstance(vRange)
                .WhenInjectedInto<ExerciseMiniMarkersEvaluationUpdater>();

            container.BindInstance(vRange)
                .WhenInjectedInto<SongTimeLineUI>();

            container.BindInstance(vBackingTrack)
                .WhenInjectedInto<SongTimeLineUI>();
        });

        Instance.Open();
    }

    /// <summary>
    /// Opens the timeline injected from the container the MenuManager instantiates pages from (the
    /// registered scene container), which binds its range and backing track.
    /// </summary>
    public static void Show()
    {
        CreateInstance().Open();
    }

    [Inject]
    public void Initialize(TimeRange vRange, ExerciseAudioTrack vBackingTrack)
    {
        backingTrack = vBackingTrack;
        SetTimeRange(vRange);

        SetLoopingBracketsActualLoopingTimes();

        MainGameplayController.OnPracticeModeEnabled += HandlePracticeModeStatus;
        // Applies the current practice mode state at once, since the event only reports later
        // changes.
        HandlePracticeModeStatus(SingletonBehaviour<MainGameplayController>.Instance.InPracticeMode);

        minMaxSlider.MinValueChanged.AddListener(OnLoopStartValueChanged);
        minMaxSlider.MaxValueChanged.AddListener(OnLoopEndValueChanged);

        // Drag handling (pausing, the loop marker, the seek on release) is wired only when this
        // parameter is on; otherwise isLoopBracketDragged stays false and moving a bracket never
        // seeks.
        if (DSP.GameParameters.Instance.PracticeModeImprovements)
        {
            minMaxSlider.BegunDrag += MinMaxSlider_BegunDrag;
        }

        // Loop changes made elsewhere on the track also move the brackets.
        vBackingTrack.LoopChanged.Subscribe(_ =>
            {
                SetLoopingBracketsActualLoopingTimes();
            })
            .AddTo(this);
    }

    public static void Hide()
    {
        if (Instance == null)
            return;

        Instance.Close();
    }

    public void SetTimeRange(TimeRange vRange)
    {
        range = vRange;

        // If both values are 0 or less, as on a fresh slider at (0, 0), the brackets are spread
        // over the whole range 0..1.
        if (minMaxSlider.MaxValue <= 0 && minMaxSlider.MinValue <= 0)
        {
            minMaxSlider.UpdateValues(0, 1);
        }
    }

    public float TimeToSliderValue(TimeSpan vTime)
    {
        // Times outside the range are pinned to the ends: a fraction of -0.2 becomes 0 and 1.3
        // becomes 1.
        return Mathf.Clamp((float)range.PositionToFractionOfRange(vTime), 0, 1);
    }

    public TimeSpan SliderValueToTime(float value)
    {
        return range.FractionOfRangeToPosition(value);
    }

    public void OnPress(bool vPressed)
    {
        // When the slider is not interactable, presses are ignored and timeSliderPressed keeps its
        // previous value.
        if (Slider.interactable)
        {
            this.timeSliderPressed = vPressed;
            if (!this.timeSliderPressed)
            {
                // On release the final seek is flagged as user input, while the seeks Update makes
                // during the press pass false.
                SetSongPositionBySlider(true);
            }
        }
    }

    public void TogglePause()
    {
        // Creates the pause trigger page if it is missing, so the Instance used below exists.
        if (MenuPage<PauseMenuTrigger>.Instance == null)
        {
            PauseMenuTrigger.Show();
        }

        MenuPage<PauseMenuTrigger>.Instance.PauseTriggerBackground.OnBackgroundPressed();
    }

    public bool IsEventInLoopRange(ExerciseEvent e)
    {
        // Half-open interval: an onset equal to the loop start counts, but one equal to the loop
        // end does not.
        return e.Onset >= backingTrack.LoopStartTime &&
               e.Onset < backingTrack.LoopEndTime;
    }

    private void HandlePracticeModeStatus(bool vEnabled)
    {
        handleSliderArea.SetActive(vEnabled);
        minMaxSlider.gameObject.SetActive(vEnabled);
        this.Slider.interactable = vEnabled;
    }

    void Update()
    {
        if (timeSliderPressed)
        {
            // While the track is buffering, the seek is skipped and is retried on a later frame.
            if (backingTrack.PlaybackState != PlaybackState.Buffering)
            {
                SetSongPositionBySlider(false);
            }
        }
        else
        {
            // When not pressed, the slider mirrors playback, overwriting any value set elsewhere.
            this.Slider.value = TimeToSliderValue(backingTrack.CurrentPlaybackPosition);
        }
    }

    private void Setup()
    {
        // Voice gets a thinner timeline, a smaller ball, its own fill rect and a transparent
        // background; both voice and drums hide the hand image.
        bool isVoice = ProfileManager.CurrentInstrument == Instrument.Voice;
        bool isPercussion = ProfileManager.CurrentInstrument == Instrument.Drums;

        handImage.SetActive(!isPercussion && !isVoice);

        fillRect.gameObject.SetActive(!isVoice);
        fillRectVoice.gameObject.SetActive(isVoice);

        Slider.fillRect = isVoice ? fillRectVoice : fillRect;

        sliderBallImageRect.SetHeight(isVoice ? SliderBallHeightVoice : SliderBallHeight);

        var color = timelineBackground.color;
        color.a = isVoice ? 0 : 1;
        timelineBackground.color = color;

        timeLineRect.SetHeight(isVoice ? TimeLineHeightVoice : TimeLineHeight);

        fillRectVoice.sizeDelta = fillRectVoiceSizeDelta;
    }

    private void SetLoopingBracketsActualLoopingTimes()
    {
        minMaxSlider.LowerValue = TimeToSliderValue(backingTrack.LoopStartTime);
        minMaxSlider.UpperValue = TimeToSliderValue(backingTrack.LoopEndTime);

        // The events carry the times stored on the track, not the clamped slider fractions.
        if (LoopStartTimeChanged != null)
        {
            LoopStartTimeChanged(backingTrack.LoopStartTime);
        }

        if (LoopEndTimeChanged != null)
        {
            LoopEndTimeChanged(backingTrack.LoopEndTime);
        }

        // The window spans the brackets horizontally; vertical anchors of -0.2 and 1.2 extend it
        // by 20% of the timeline height above and below.
        MasteryModeWindow.anchorMin = new Vector2(minMaxSlider.LowerValue, -0.2f);
        MasteryModeWindow.anchorMax = new Vector2(minMaxSlider.UpperValue, 1.2f);
    }

    private void OnLoopStartValueChanged(float value)
    {
        // Records that the start bracket moved, so that when the drag ends, playback seeks to the
        // new loop start rather than back to where the drag began.
        loopStartPositionChanged = true;

        backingTrack.LoopStartTime = SliderValueToTime(value);

        SetLoopingTimesAndPlaybackPosition(backingTrack.LoopStartTime);
    }

    private void OnLoopEndValueChanged(float value)
    {
        backingTrack.LoopEndTime = SliderValueToTime(value);

        SetLoopingTimesAndPlaybackPosition(backingTrack.LoopEndTime);
    }

    private void SetLoopingTimesAndPlaybackPosition(TimeSpan time)
    {
        if (DSP.GameParameters.Instance.PracticeModeImprovements)
        {
            // Only during a bracket drag does a bracket move seek the track and move the loop
            // marker to the bracket's time.
            if (this.isLoopBracketDragged)
            {
                this.backingTrack.SeekPlaybackPosition(time, false);
                SongTimeLineUI.LoopRangeMarkerTime.Value = time;
            }
        }

        // Places the brackets from the loop times the track actually stored.
        SetLoopingBracketsActualLoopingTimes();
    }

    public void SetSongPositionBySlider(bool userInput)
    {
        TimeSpan newTime = SliderValueToTime(Slider.value);
        backingTrack.SeekPlaybackPosition(newTime, userInput, true);
    }

    public void ShowFingerColorsPopupPage()
    {
        SimpleMenuPage<FingerColorsPopup>.Show();
    }

    private void MinMaxSlider_BegunDrag()
    {
        this.isLoopBracketDragged = true;
        this.loopStartPositionChanged = false;

        // Removing before adding leaves exactly one EndedDrag subscription, even if BegunDrag
        // fires twice without an end.
        this.minMaxSlider.EndedDrag -= MinMaxSlider_EndedDrag;
        this.minMaxSlider.EndedDrag += MinMaxSlider_EndedDrag;

        this.sliderBallImageRect.gameObject.SetActive(false);
        SongTimeLineUI.BallVisible.Value = false;

        SongTimeLineUI.LoopRangeMarkerVisible.Value = true;

        // Remembers whether playback was running, so that EndedDrag resumes it only in that case.
        wasPlaying = SingletonBehaviour<MainGameplayController>.Instance.IsPlaying();

        if (wasPlaying)
        {
            SingletonBehaviour<MainGameplayController>.Instance.Pause(false);
        }

        // Saved so that a drag that moves only the end bracket returns playback to this position.
        positionOnBeginDrag = this.SliderValueToTime(this.Slider.value);
    }

    private void MinMaxSlider_EndedDrag()
    {
        this.isLoopBracketDragged = false;

        // The handler removes itself, so it serves a single drag.
        this.minMaxSlider.EndedDrag -= MinMaxSlider_EndedDrag;

        this.sliderBallImageRect.gameObject.SetActive(true);
        SongTimeLineUI.BallVisible.Value = true;

        SongTimeLineUI.LoopRangeMarkerVisible.Value = false;

        TimeSpan position = loopStartPositionChanged ? backingTrack.LoopStartTime : positionOnBeginDrag;
        backingTrack.SeekPlaybackPosition(position, true);

        if (wasPlaying)
        {
            SingletonBehaviour<MainGameplayController>.Instance.Play();
        }
    }

    private void UpdateMasteryModeVisuals()
    {
        this.handImage.SetActive(!MasteryMode.Enabled);
        // With mastery mode on, the slider and brackets are interactive only in manual mode, and
        // auto mode shows the mastery window instead; with it off, the practice controls are
        // disabled here, overriding the practice mode state.
        HandlePracticeModeStatus(MasteryMode.Enabled && !MasteryMode.Auto.Value);
        this.MasteryModeWindow.gameObject.SetActive(MasteryMode.Enabled && MasteryMode.Auto.Value);
    }
}
