/*
 * Drives a playback slider and two loop bracket sliders from an audio track obtained through an
 * injected getter. Slider values are 0–1 fractions of the current TimeRange, converted by
 * TimeToSliderValue and SliderValueToTime. Each frame, Update either mirrors the playing track's
 * position or, while the pointer is held with seeking enabled, seeks a non-playing track to the
 * slider. Releasing the pointer seeks and reports the new position through the injected callback.
 * InjectDependencies must run before the first Update, because Update calls the getter without
 * checking it.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SongTimeline : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField]
    private Slider slider;

    [SerializeField]
    private Slider leftLoopBracket;

    [SerializeField]
    private Slider rightLoopBracket;

    [SerializeField]
    private ExerciseEventMiniMarkers miniMarkers;

    private TimeRange range;
    /// <summary>
    /// True between pointer down and up. While it is set with seeking on, playback does not move
    /// the slider, and SetSliderPosition ignores updates either way, so the user's drag is not
    /// overwritten.
    /// </summary>
    private bool timeSliderPressed;

    private bool seekingEnabled = true;
    private bool loopingEnabled;

    private Func<ExerciseAudioTrack> getExerciseAudioTrack;
    private Action<TimeSpan> updatePositionCallback;

    public ExerciseEventMiniMarkers MiniMarkers
    {
        get { return miniMarkers; }
    }

    /// <summary>
    /// Initialize reads the track's position without a null check, so the getter must already
    /// return a track at this point.
    /// </summary>
    public void InjectDependencies(Func<ExerciseAudioTrack> getExerciseAudioTrack, Action<TimeSpan> updatePositionCallback)
    {
        this.getExerciseAudioTrack = getExerciseAudioTrack;
        this.updatePositionCallback = updatePositionCallback;
        Initialize();
    }

    private void Update()
    {
        var exerciseAudioTrack = getExerciseAudioTrack();

        if (exerciseAudioTrack == null)
            return;

        if (seekingEnabled && timeSliderPressed)
        {
            // Scrubbing seeks on every frame, but only while the track is not playing; a playing
            // track is seeked once, on pointer up.
            if (exerciseAudioTrack.PlaybackState != PlaybackState.Playing)
                SetSongPositionBySlider();
        }
        else
        {
            if (exerciseAudioTrack.PlaybackState == PlaybackState.Playing)
                slider.value = TimeToSliderValue(exerciseAudioTrack.CurrentPlaybackPosition);
        }
    }

    public void OnDestroy()
    {
        if (loopingEnabled)
        {
            leftLoopBracket.onValueChanged.RemoveListener((e) => OnLoopStartBracketDragFinished());
            rightLoopBracket.onValueChanged.RemoveListener((e) => OnLoopEndBracketDragFinished());
        }
    }

    public void RenderTabMarkers(MusicScore.MusicScoreTab scoreTab, MusicScoreTimeGrid timeGrid, TimeRange songTimeRange)
    {
        MiniMarkers.RenderTabMarkers(scoreTab, timeGrid, songTimeRange);

        UpdateSongPlaybackRange(songTimeRange);
    }

    public void SetSliderPosition(TimeSpan position)
    {
        if (!timeSliderPressed)
            slider.value = TimeToSliderValue(position);
    }

    public void UpdateSongPlaybackRange(TimeRange songTimeRange)
    {
        SetTimeRange(songTimeRange);
        // Bracket values are fractions of the range, so the range is replaced before they are
        // recomputed.
        SetLoopingBracketsActualLoopingTimes();
    }

    private void Initialize()
    {
        UpdateSeekingAndLoopingControls();
        slider.interactable = seekingEnabled;

        var exerciseAudioTrack = getExerciseAudioTrack();
        slider.value = TimeToSliderValue(exerciseAudioTrack.CurrentPlaybackPosition);

        if (loopingEnabled)
        {
            // These listeners run on every value change, not only when a drag ends.
            leftLoopBracket.onValueChanged.AddListener((e) => OnLoopStartBracketDragFinished());
            rightLoopBracket.onValueChanged.AddListener((e) => OnLoopEndBracketDragFinished());
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        timeSliderPressed = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        timeSliderPressed = false;
        // Commits the position on every release, even while playing or with seeking disabled, and
        // passes true for the editor tab update.
        SetSongPositionBySlider(true);
    }

    private void SetTimeRange(TimeRange value)
    {
        range = value;
        // Brackets reset to the full range; UpdateSongPlaybackRange then moves them to the track's
        // loop times.
        leftLoopBracket.value = 0;
        rightLoopBracket.value = 1;
    }

    private float TimeToSliderValue(TimeSpan time)
    {
        // Out-of-range fractions are clamped: a time that maps to 1.25 gives 1 and one that maps
        // to -0.1 gives 0, which pins the handle at an end.
        return Mathf.Clamp((float)range.PositionToFractionOfRange(time), 0f, 1f);
    }

    private TimeSpan SliderValueToTime(float sliderValue)
    {
        return range.FractionOfRangeToPosition(sliderValue);
    }

    private void UpdateSeekingAndLoopingControls()
    {
        slider.handleRect.gameObject.SetActive(seekingEnabled);

        leftLoopBracket.gameObject.SetActive(loopingEnabled);
        rightLoopBracket.gameObject.SetActive(loopingEnabled);
    }

    private void SetLoopingBracketsActualLoopingTimes()
    {
        var exerciseAudioTrack = getExerciseAudioTrack();
        leftLoopBracket.value = TimeToSliderValue(exerciseAudioTrack.LoopStartTime);
        rightLoopBracket.value = TimeToSliderValue(exerciseAudioTrack.LoopEndTime);
    }

    private void OnLoopStartBracketDragFinished()
    {
        var exerciseAudioTrack = getExerciseAudioTrack();
        exerciseAudioTrack.LoopStartTime = SliderValueToTime(leftLoopBracket.value);
        // Re-reads both loop times from the track so the brackets show the values the track holds.
        SetLoopingBracketsActualLoopingTimes();
    }

    private void OnLoopEndBracketDragFinished()
    {
        var exerciseAudioTrack = getExerciseAudioTrack();
        exerciseAudioTrack.LoopEndTime = SliderValueToTime(rightLoopBracket.value);
        SetLoopingBracketsActualLoopingTimes();
    }

    private void SetSongPositionBySlider(bool updateEditorTab = false)
    {
        TimeSpan newSongPosition = SliderValueToTime(slider.value);
        var exerciseAudioTrack = getExerciseAudioTrack();

        exerciseAudioTrack.SeekPlaybackPosition(newSongPosition, updateEditorTab, true);

        // The callback is optional and receives the same time that was passed to the seek.
        if (updatePositionCallback != null)
            updatePositionCallback(newSongPosition);
    }
}
