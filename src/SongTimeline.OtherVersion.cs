/*
 * Drives the song timeline: a position slider and two loop-bracket sliders, all mapped onto a
 * TimeRange as fractions from 0 to 1. Each frame it either seeks the shared audio track from the
 * slider, while the slider is held and playback is stopped, or makes the slider follow the playing
 * position. Each change to a loop bracket writes the track's loop start or end time, then re-reads
 * both times so the brackets match the track. Two flags gate the seek handle, the brackets and the
 * bracket listeners.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SongTimeline : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
  [SerializeField] Slider slider;
  [SerializeField] Slider leftLoopBracket;
  [SerializeField] Slider rightLoopBracket;
  [SerializeField] ExerciseEventMiniMarkers miniMarkers;

  TimeRange range;

  bool timeSliderPressed;

  bool loopingEnabled;
  bool seekingEnabled;

  public ExerciseEventMiniMarkers MiniMarkers { get { return miniMarkers; } }

  void Awake()
  {
    Initialize();
  }

  public void RenderTabMarkers(MusicScore.MusicScoreTab tab, MusicScoreTimeGrid grid, TimeRange playRange)
  {
    MiniMarkers.RenderTabMarkers(tab, grid, playRange);
    UpdateSongPlaybackRange(playRange);
  }

  public void SetSliderPosition(TimeSpan t)
  {
    slider.value = TimeToSliderValue(t);
  }

  public void UpdateSongPlaybackRange(TimeRange range)
  {
    SetTimeRange(range);
    SetLoopingBracketsActualLoopingTimes();
  }

  void SetTimeRange(TimeRange range)
  {
    this.range = range;
    // The brackets are first reset to the full range, and UpdateSongPlaybackRange then overwrites
    // them with the track's loop times.
    leftLoopBracket.value = 0;
    rightLoopBracket.value = 1;
  }

  float TimeToSliderValue(TimeSpan t)
  {
    // Clamping pins any time whose fraction falls outside 0 to 1 to the nearest end of the slider,
    // so a position past the range end shows at 1.
    return Mathf.Clamp((float)range.PositionToFractionOfRange(t), 0, 1);
  }

  TimeSpan SliderValueToTime(float value)
  {
    // Mapping back is the inverse of TimeToSliderValue. For example, a slider value of 0 gives the range start.
    return range.FractionOfRangeToPosition((double)value);
  }

  public void OnPointerDown(UnityEngine.EventSystems.PointerEventData data)
  {
    timeSliderPressed = true;
  }

  public void OnPointerUp(UnityEngine.EventSystems.PointerEventData data)
  {
    timeSliderPressed = false;
  }

  void Initialize()
  {
    UpdateSeekingAndLoopingControls();

    slider.interactable = seekingEnabled;

    ExerciseAudioTrack audioTrack = GetCurrentExerciseAudioTrack();

    // This reads the audio track without a null check, so EditorUICanvas.Instance and its
    // AudioTrack must exist before this component wakes.
    slider.value = TimeToSliderValue(audioTrack.CurrentPlaybackPosition);

    if(loopingEnabled)
    {
      leftLoopBracket.onValueChanged.AddListener(delegate { OnLoopStartBracketDragFinished();});
      rightLoopBracket.onValueChanged.AddListener(delegate { OnLoopEndBracketDragFinished();});
    }
  }

  void OnDestroy()
  {
    if(loopingEnabled)
    {
      leftLoopBracket.onValueChanged.RemoveListener(delegate { OnLoopStartBracketDragFinished();});
      rightLoopBracket.onValueChanged.RemoveListener(delegate { OnLoopEndBracketDragFinished();});
    }
  }

  void UpdateSeekingAndLoopingControls()
  {
    slider.handleRect.gameObject.SetActive(seekingEnabled);
    leftLoopBracket.gameObject.SetActive(loopingEnabled);
    rightLoopBracket.gameObject.SetActive(loopingEnabled);
  }
  
  void Update()
  {
    ExerciseAudioTrack audioTrack = GetCurrentExerciseAudioTrack();
    if(audioTrack == null)
    {
      return;
    }

    if(seekingEnabled && timeSliderPressed)
    {
      // While the slider is held, seeking happens only when the track is not playing; during
      // playback neither seeking nor following runs, so the handle stays where the user put it.
      if(audioTrack.PlaybackStatus != PlaybackState.PLAYING)
      {
        SetSongPositionBySlider(false);
      }
    }
    else if(audioTrack.PlaybackStatus == PlaybackState.PLAYING)
    {
      slider.value = TimeToSliderValue(audioTrack.CurrentPlaybackPosition);
    }
  }

  ExerciseAudioTrack GetCurrentExerciseAudioTrack()
  {
    return EditorUICanvas.Instance.AudioTrack;
  }

  void SetLoopingBracketsActualLoopingTimes()
  {
    ExerciseAudioTrack audioTrack = GetCurrentExerciseAudioTrack();

    leftLoopBracket.value = TimeToSliderValue(audioTrack.LoopStartTime);
    rightLoopBracket.value = TimeToSliderValue(audioTrack.LoopEndTime);
  }

  void OnLoopStartBracketDragFinished()
  {
    ExerciseAudioTrack audioTrack = GetCurrentExerciseAudioTrack();
    audioTrack.LoopStartTime = SliderValueToTime(leftLoopBracket.value);
    // Re-reading both loop times after setting one places the brackets at the values the track
    // actually holds, not at the raw bracket positions.
    SetLoopingBracketsActualLoopingTimes();
  }

  void OnLoopEndBracketDragFinished()
  {
    ExerciseAudioTrack audioTrack = GetCurrentExerciseAudioTrack();
    audioTrack.LoopEndTime = SliderValueToTime(rightLoopBracket.value);
    SetLoopingBracketsActualLoopingTimes();
  }

  void SetSongPositionBySlider(bool isMidDrag)
  {
    TimeSpan playBackPosition = SliderValueToTime(slider.value);

    ExerciseAudioTrack audioTrack = GetCurrentExerciseAudioTrack();
    // Update calls this with isMidDrag false on every frame while the slider is held.
    audioTrack.SeekPlaybackPosition(playBackPosition, isMidDrag, true);
  }
}
