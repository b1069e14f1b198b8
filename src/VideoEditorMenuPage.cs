/*
 * Runs the video editor screen: a video player, three range sliders for event timing, and a bar of
 * coloured rectangles marking where each event sits in the video. ShowInstance subscribes to the
 * data handler's create and delete events, points the player at the selected video and opens the
 * button bar. Once the player reports the video is prepared, the bar is rebuilt from the parsed
 * task, one rectangle per event. Later creations and deletions update the rectangle at the same
 * index, so list position and event index have to stay aligned. Other pages read timing back
 * through EventData and CurrentPlaybackTime.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using System;
using System.Collections.Generic;
using System.Linq;

public class VideoEditorMenuPage : AnimatedMenuPage<VideoEditorMenuPage>
{
  [Header("Video Components")]
  [SerializeField]
  private Text labelCurrentEvent;
  [SerializeField]
  private RectTransform videoKnob;
  [SerializeField]
  [Header("Video Events Sliders")]
  private UIVideoPlayer uiVideoPlayer;
  [SerializeField]
  private BidirectionalSlider mainTimeSlider;
  [SerializeField]
  private BidirectionalSlider secondaryTimeSlider;
  [SerializeField]
  private BidirectionalSlider loopTimeSlider;
  [SerializeField]
  private GameObject timePickerPopup;
  [SerializeField]
  private InputField timePickerInput;
  [SerializeField]
  [Header("Events Display")]
  private RectTransform backgroundEvents;
  [SerializeField]
  private RectTransform eventIndicator;
  private VideoEditorDataHandler editorDataHandler;
  private BidirectionalSlider timePickerSlider;
  /// <summary>
  /// Event markers in event order; index i marks event i.
  /// </summary>
  private List<RectTransform> eventIndicatorRects;

  /// <summary>
  /// None is a real bit with value 1 rather than 0, and SetupSliders tests it like the other flags.
  /// </summary>
  [Flags]
  public enum SliderFlags
  {
    None = 1,
    EventSlider = 2,
    ListenSlider = 4,
    LoopSlider = 8,
    PauseHandler = 16,
    OnlyLeftEventHandle = 32
  }

  public TimeSpan CurrentPlaybackTime => uiVideoPlayer.CurrentPlaybackTime;

  /// <summary>
  /// Builds a new snapshot from the sliders on each read; only the main slider supplies pause
  /// times.
  /// </summary>
  public EventTimingData EventData
  {
    get
    {
      var eventData = new EventTimingData(mainTimeSlider.StartTime, mainTimeSlider.EndTime, secondaryTimeSlider.StartTime,
        secondaryTimeSlider.EndTime, loopTimeSlider.StartTime, loopTimeSlider.EndTime, mainTimeSlider.PauseTimes);
      return eventData;
    }
  }

  public struct EventTimingData
  {
    public TimeSpan StartTime;
    public TimeSpan EndTime;
    public TimeSpan DrawStart;
    public TimeSpan DrawEnd;
    public TimeSpan LoopStart;
    public TimeSpan LoopEnd;
    public List<TimeSpan> PauseTimes;

    public EventTimingData(TimeSpan startTime, TimeSpan endTime, TimeSpan drawStart, TimeSpan drawEnd, TimeSpan loopStart = default(TimeSpan),
      TimeSpan loopEnd = default(TimeSpan), List<TimeSpan> pauseTimes = null)
    {
      StartTime = startTime;
      EndTime = endTime;
      DrawStart = drawStart;
      DrawEnd = drawEnd;
      LoopStart = loopStart;
      LoopEnd = loopEnd;
      PauseTimes = pauseTimes;
    }
  }

  public static void Show(VideoEditorDataHandler dataHandler)
  {
    MenuPage<VideoEditorMenuPage>.CreateInstance().ShowInstance(dataHandler);
  }

  protected override void Awake()
  {
    base.Awake();
    // Registered once per instance here, so a re-shown page does not add the listener again.
    uiVideoPlayer.OnPrepareCompleted.AddListener(VideoPrepareCompleted);
    eventIndicatorRects = new List<RectTransform>();
  }

  private void ShowInstance(VideoEditorDataHandler dataHandler)
  {
    editorDataHandler = dataHandler;
    editorDataHandler.OnEventCreated += EventCreated;
    editorDataHandler.OnEventDeleted += EventDeleted;
    // The handlers are attached before the player gets its URL, so events created after
    // preparation also get markers.
    Open();
    uiVideoPlayer.StreamURL = dataHandler.GetSelectedVideo().Url;
    VideoEditorButtonsMenuPage.Show(editorDataHandler);
  }

  public static void Hide()
  {
    // Does nothing unless the editor is on screen; otherwise it closes the editor and returns to
    // the interactive video editor page.
    if (!MenuPage<VideoEditorMenuPage>.Visible.Value)
      return;
    MenuPage<VideoEditorMenuPage>.Instance.Close();
    InteractiveVideoEditorMenuPage.Show();
  }

  protected override void OnDestroy()
  {
    // The button bar is discarded with the editor, so it is not left open on its own.
    if (MenuPage<VideoEditorButtonsMenuPage>.Visible.Value)
    {
      MenuPage<VideoEditorButtonsMenuPage>.Instance.DiscardMenuPage();
    }

    uiVideoPlayer.OnPrepareCompleted.RemoveAllListeners();
    // Unsubscribing stops the data handler from calling into this destroyed page.
    editorDataHandler.OnEventCreated -= EventCreated;
    editorDataHandler.OnEventDeleted -= EventDeleted;
    base.OnDestroy();
  }

  public void VideoPrepareCompleted()
  {
    // Clearing first means a second prepare of the same video does not duplicate markers.
    ClearIndicators();
    var video = editorDataHandler.GetSelectedVideo();
    var taskJson = editorDataHandler.GetVideoTaskJson(video);
    var task = editorDataHandler.ParseVideoTask(taskJson);
    // A task with no event list leaves the bar empty.
    if (task.Events != null)
    {
      for (var index = 0; index < task.Events.Count; index++)
      {
        CreateEventIndicator();
        SetupEventIndicator(task.Events[index].EventStart, task.Events[index].EventEnd, index);
      }
    }
  }

  public void SetupSliders(SliderFlags sliderFlags, EventTimingData? eventData = null)
  {
    // With the None bit set, the label is hidden and the player may hide its controls again.
    // Without it, the video is paused, auto-hiding is turned off and the video-area press handler
    // runs.
    if ((sliderFlags & SliderFlags.None) == SliderFlags.None)
    {
      labelCurrentEvent.gameObject.SetActive(false);
      uiVideoPlayer.HideControlsDisabled = false;
    }
    else
    {
      uiVideoPlayer.OnPauseButtonPressed();
      uiVideoPlayer.HideControlsDisabled = true;
      uiVideoPlayer.OnVideoAreaPressed();
    }

    var showPauseHandler = (sliderFlags & SliderFlags.PauseHandler) == SliderFlags.PauseHandler;
    // All sliders are laid out from the knob's current screen x position.
    var knobPositionX = videoKnob.position.x;
    // Each of the three sliders is set up with the video's duration when its flag is set and
    // hidden otherwise. Saved timing in eventData is applied only when it is given.
    if ((sliderFlags & SliderFlags.EventSlider) == SliderFlags.EventSlider)
    {
      mainTimeSlider.Initialize(uiVideoPlayer.VideoDuration, knobPositionX, showPauseHandler);
      var onlyLeftHandle = (sliderFlags & SliderFlags.OnlyLeftEventHandle) == SliderFlags.OnlyLeftEventHandle;
      mainTimeSlider.SetupHandlesVisibility(onlyLeftHandle);
      if (eventData.HasValue)
      {
        mainTimeSlider.SetupSlider(eventData.Value.StartTime, eventData.Value.EndTime, eventData.Value.PauseTimes);
      }
    }
    else
    {
      mainTimeSlider.gameObject.SetActive(false);
    }

    if ((sliderFlags & SliderFlags.ListenSlider) == SliderFlags.ListenSlider)
    {
      secondaryTimeSlider.Initialize(uiVideoPlayer.VideoDuration, knobPositionX, showPauseHandler);
      if (eventData.HasValue)
      {
        secondaryTimeSlider.SetupSlider(eventData.Value.DrawStart, eventData.Value.DrawEnd);
      }
    }
    else
    {
      secondaryTimeSlider.gameObject.SetActive(false);
    }

    if ((sliderFlags & SliderFlags.LoopSlider) == SliderFlags.LoopSlider)
    {
      loopTimeSlider.Initialize(uiVideoPlayer.VideoDuration, knobPositionX, showPauseHandler);
      if (eventData.HasValue)
      {
        loopTimeSlider.SetupSlider(eventData.Value.LoopStart, eventData.Value.LoopEnd);
      }
    }
    else
    {
      loopTimeSlider.gameObject.SetActive(false);
    }
  }

  public void SetCurrentEventText(string eventName)
  {
    labelCurrentEvent.text = string.Format("Current Event: {0}", eventName);
    labelCurrentEvent.gameObject.SetActive(true);
  }

  public void ShowTimePicker(BidirectionalSlider slider)
  {
    timePickerSlider = slider;
    ToggleTimePickerPopup();
  }

  public void ToggleTimePickerPopup()
  {
    timePickerPopup.SetActive(!timePickerPopup.activeSelf);
  }

  public void RegisterTimeManually()
  {
    // Reads seconds, so "12.5" becomes 12.5 seconds. float.Parse uses the current culture and
    // throws on text that is not a number.
    var time = TimeSpan.FromSeconds(float.Parse(timePickerInput.text));
    timePickerSlider.SetSliderStartTime(time);
    // The slider reference is cleared after use, so a new ShowTimePicker call is needed before the
    // next manual entry.
    timePickerSlider = null;
    ToggleTimePickerPopup();
  }

  public void EventCreated(TimeSpan startTime, TimeSpan endTime, int index)
  {
    // Adds one marker when the index is past the end of the list, then positions the marker at
    // that index.
    if (index >= eventIndicatorRects.Count)
    {
      CreateEventIndicator();
    }

    SetupEventIndicator(startTime, endTime, index);
  }

  public void EventDeleted(int index)
  {
    Destroy(eventIndicatorRects[index].gameObject);
    // Removing shifts later markers down by one, keeping them in line with the index numbers.
    eventIndicatorRects.RemoveAt(index);
  }

  private void CreateEventIndicator()
  {
    var indicator = InstantiateExtensions.InstantiateAndPrepare<RectTransform>(backgroundEvents, eventIndicator, false, (DiContainer)null);
    var image = indicator.GetComponent<Image>();
    image.color = CreateRandomColor();
    eventIndicatorRects.Add(indicator);
  }

  private void SetupEventIndicator(TimeSpan startTime, TimeSpan endTime, int index)
  {
    // Maps time to pixels by the background's width. For example, an 800-wide bar and a 200-second
    // video give 4 per second, so an event from 10 to 30 seconds is inset 40 from the left and is
    // 80 wide.
    var indicator = eventIndicatorRects.ElementAt(index);
    var durationSeconds = uiVideoPlayer.VideoDuration.ToSeconds();
    var widthPerSecond = backgroundEvents.rect.width / durationSeconds;
    var width = (endTime.ToSeconds() - startTime.ToSeconds()) * widthPerSecond;
    indicator.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, widthPerSecond * startTime.ToSeconds(), width);
  }

  private Color CreateRandomColor()
  {
    // Averaging a random value with white's channel (1) keeps each channel between 0.5 and 1. For
    // example, a roll of 0.2 gives 0.6, so markers come out as light tints.
    var red = (UnityEngine.Random.Range(0f, 1f) + Color.white.r) / 2f;
    var green = (UnityEngine.Random.Range(0f, 1f) + Color.white.g) / 2f;
    var blue = (UnityEngine.Random.Range(0f, 1f) + Color.white.b) / 2f;
    return new Color(red, green, blue);
  }

  private void ClearIndicators()
  {
    // Destroys every marker object before emptying the list, so no orphaned rectangles stay under
    // the background.
    for (var index = 0; index < eventIndicatorRects.Count; index++)
    {
      Destroy(eventIndicatorRects[index].gameObject);
    }

    eventIndicatorRects.Clear();
  }
}
