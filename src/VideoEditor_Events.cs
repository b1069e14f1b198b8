/*
 * Provides the side panels for adding or editing one timed event in the video editor (pitch
 * drawing, pitch range test, song selection and spectrogram), plus a panel that saves the lesson
 * to a file. Each event panel takes the shared VideoEditorDataHandler and an end callback, opens,
 * and then either loads the handler's CurrentEvent into the VideoEditorMenuPage sliders or sets up
 * empty sliders with its own flag set; if that editor page is not visible, it closes at once.
 * Saving reads the sliders' EventData and passes it to the handler, then runs the discard path,
 * which clears CurrentEvent, resets the sliders, closes the panel and calls the end callback.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class VideoEditorPitchDrawerMenuPage : AnimatedMenuPage<VideoEditorPitchDrawerMenuPage>
{
    /// <summary>
    /// Only the left event handle is offered; OnSaveEventPressed sets the end time itself.
    /// </summary>
    private static VideoEditorMenuPage.SliderFlags config = VideoEditorMenuPage.SliderFlags.EventSlider | VideoEditorMenuPage.SliderFlags.OnlyLeftEventHandle;

    [SerializeField] private InputField durationInput = null;

    private VideoEditorDataHandler editorDataHandler;
    private Action onEndCallback;


    /// <summary>
    /// The handler reference is shared rather than copied, so saves land in the caller's lesson
    /// data.
    /// </summary>
    public static void Show(VideoEditorDataHandler dataHandler, Action onEnd)
    {
        var page = MenuPage<VideoEditorPitchDrawerMenuPage>.CreateInstance(null);
        page.ShowInstance(dataHandler, onEnd);
    }

    /// <summary>
    /// A non-null CurrentEvent means an existing event is being edited; null means a new event is
    /// being added with empty sliders.
    /// </summary>
    private void ShowInstance(VideoEditorDataHandler dataHandler, Action onEnd)
    {
        onEndCallback = onEnd;
        editorDataHandler = dataHandler;

        Open();

        // Check if the editor page is visible
        if (MenuPage<VideoEditorMenuPage>.Visible.Value)
        {
            if (editorDataHandler.CurrentEvent != null)
            {
                LoadEvent();
            }
            else
            {
                MenuPage<VideoEditorMenuPage>.Instance.SetupSliders(config);
            }
        }
        else
        {
            Close();
        }
    }

    /// <summary>
    /// Closes through the static instance without the discard path, so CurrentEvent and the end
    /// callback are left untouched.
    /// </summary>
    public static void Hide()
    {
        MenuPage<VideoEditorPitchDrawerMenuPage>.Instance.Close();
    }

    private void LoadEvent()
    {
        // The draw-range and loop values are zero because this event has none; its duration is
        // shown in seconds in the input field.
        var eventData = new VideoEditorMenuPage.EventTimingData(
            editorDataHandler.CurrentEvent.EventStart,
            editorDataHandler.CurrentEvent.EventEnd,
            TimeSpan.Zero,
            TimeSpan.Zero,
            TimeSpan.Zero,
            TimeSpan.Zero
        );

        durationInput.text = editorDataHandler.CurrentEvent.PitchDrawingData.Duration.ToSeconds().ToString();

        MenuPage<VideoEditorMenuPage>.Instance.SetupSliders(config, eventData);
        MenuPage<VideoEditorMenuPage>.Instance.SetCurrentEventText("Pitch Drawer");
    }

    public void OnSaveEventPressed()
    {
        if (MenuPage<VideoEditorMenuPage>.Visible.Value)
        {
            // If the text does not parse, duration stays 0 and a zero duration is saved.
            float.TryParse(durationInput.text, out float duration);

            var eventData = MenuPage<VideoEditorMenuPage>.Instance.EventData;
            // The end is fixed two seconds after the start, so a start at 12s gives an end at 14s,
            // whatever the slider shows.
            eventData.EndTime = eventData.StartTime + TimeSpan.FromSeconds(2);
            editorDataHandler.SavePitchDrawerTimes(
                eventData.StartTime,
                eventData.EndTime,
                TimeSpan.FromSeconds(duration)
            );

            // Reuses the discard path to clear the edited event, reset the sliders, close the
            // panel and notify the caller.
            OnDiscardEventPressed();
        }
    }

    public void OnDiscardEventPressed()
    {
        // Clearing CurrentEvent ends edit mode, so the next panel opened with this handler starts
        // a new event.
        editorDataHandler.CurrentEvent = null;

        if (MenuPage<VideoEditorMenuPage>.Visible.Value)
        {
            MenuPage<VideoEditorMenuPage>.Instance.SetupSliders(VideoEditorMenuPage.SliderFlags.None);
        }

        Close();

        if (onEndCallback != null)
        {
            onEndCallback();
        }
    }

    public override void OnBackPressed()
    {
        OnDiscardEventPressed();
    }
}

public class VideoEditorPitchTestMenuPage : AnimatedMenuPage<VideoEditorPitchTestMenuPage>
{
    /// <summary>
    /// Event range plus a loop range and pause markers.
    /// </summary>
    private static VideoEditorMenuPage.SliderFlags config = VideoEditorMenuPage.SliderFlags.EventSlider | VideoEditorMenuPage.SliderFlags.LoopSlider | VideoEditorMenuPage.SliderFlags.PauseHandler;

    private VideoEditorDataHandler editorDataHandler;
    private Action onEndCallback;


    public static void Show(VideoEditorDataHandler dataHandler, Action onEnd)
    {
        var page = MenuPage<VideoEditorPitchTestMenuPage>.CreateInstance(null);
        page.ShowInstance(dataHandler, onEnd);
    }

    private void ShowInstance(VideoEditorDataHandler dataHandler, Action onEnd)
    {
        onEndCallback = onEnd;
        editorDataHandler = dataHandler;

        Open();
        
        // Check if the editor page is visible
        if (MenuPage<VideoEditorMenuPage>.Visible.Value)
        {
            if (editorDataHandler.CurrentEvent != null)
            {
                LoadEvent();
            }
            else
            {
                MenuPage<VideoEditorMenuPage>.Instance.SetupSliders(config);
            }
        }
        else
        {
            Close();
        }
    }

    public static void Hide()
    {
        MenuPage<VideoEditorPitchTestMenuPage>.Instance.Close();
    }

    private void LoadEvent()
    {
        var pauses = new List<TimeSpan>();
        // Pauses are stored as offsets from the event start but shown as absolute times: a start
        // at 10s with an offset of 2s places a pause at 12s.
        for (int i = 0; i < editorDataHandler.CurrentEvent.PauseOffsets.Count; ++i)
        {
            pauses.Add(editorDataHandler.CurrentEvent.EventStart + editorDataHandler.CurrentEvent.PauseOffsets[i]);
        }

        // The loop end is the loop start plus the loop duration; a loop start of 5s with a
        // duration of 3s gives 8s.
        var eventData = new VideoEditorMenuPage.EventTimingData(
            editorDataHandler.CurrentEvent.EventStart,
            editorDataHandler.CurrentEvent.EventEnd,
            TimeSpan.Zero,
            TimeSpan.Zero,
            editorDataHandler.CurrentEvent.LoopStart,
            editorDataHandler.CurrentEvent.LoopStart + editorDataHandler.CurrentEvent.LoopDuration,
            pauses
        );

        MenuPage<VideoEditorMenuPage>.Instance.SetupSliders(config, eventData);
        MenuPage<VideoEditorMenuPage>.Instance.SetCurrentEventText("Pitch Range Test");
    }

    public void OnSaveEventPressed()
    {
        if (MenuPage<VideoEditorMenuPage>.Visible.Value)
        {
            var eventData = MenuPage<VideoEditorMenuPage>.Instance.EventData;
            // Pause, loop and event times are passed in the absolute form the sliders hold.
            editorDataHandler.SavePitchRangeChallenge(eventData.StartTime, eventData.EndTime, eventData.PauseTimes, eventData.LoopStart, eventData.LoopEnd);

            OnDiscardEventPressed();
        }
    }

    public void OnDiscardEventPressed()
    {
        editorDataHandler.CurrentEvent = null;

        if (MenuPage<VideoEditorMenuPage>.Visible.Value)
        {
            MenuPage<VideoEditorMenuPage>.Instance.SetupSliders(VideoEditorMenuPage.SliderFlags.None);
        }
        
        Close();
        
        if (onEndCallback != null)
        {
            onEndCallback();
        }
    }

    public override void OnBackPressed()
    {
        OnDiscardEventPressed();
    }
}

/// <summary>
/// Has no sliders and only collects a file name for the handler.
/// </summary>
public class VideoEditorSaveMenuPage : AnimatedMenuPage<VideoEditorSaveMenuPage>
{
    [SerializeField] private InputField filenameInput = null;

    private VideoEditorDataHandler editorDataHandler;
    private Action onEndCallback;


    public static void Show(VideoEditorDataHandler dataHandler, Action onEnd)
    {
        var page = MenuPage<VideoEditorSaveMenuPage>.CreateInstance(null);
        page.ShowInstance(dataHandler, onEnd);
    }

    private void ShowInstance(VideoEditorDataHandler dataHandler, Action onEnd)
    {
        editorDataHandler = dataHandler;
        onEndCallback = onEnd;
        
        Open();
    }

    public void OnSaveEventPressed()
    {
        var filename = filenameInput.text;
        // Saving needs a non-empty name and an end callback; otherwise the press does nothing and
        // the panel stays open.
        if (!string.IsNullOrEmpty(filename) && onEndCallback != null)
        {
            editorDataHandler.SaveInfo(filename);
            OnDiscardEventPressed();
        }
    }

    public void OnDiscardEventPressed()
    {
        // Close runs before the callback, so the caller acts on a panel that is already closing.
        Close();

        if (onEndCallback != null)
        {
            onEndCallback();
        }
    }

    public override void OnBackPressed()
    {
        OnDiscardEventPressed();
    }
}

public class VideoEditorSongSelectionMenuPage : AnimatedMenuPage<VideoEditorSongSelectionMenuPage>
{
    private const string EventSongSelectionText = "Song Selection";
    private static VideoEditorMenuPage.SliderFlags config = VideoEditorMenuPage.SliderFlags.EventSlider | VideoEditorMenuPage.SliderFlags.LoopSlider | VideoEditorMenuPage.SliderFlags.PauseHandler;

    [SerializeField] private Text songSelectionText = null;

    private VideoEditorDataHandler editorDataHandler;
    private Action onEndCallback;
    /// <summary>
    /// The song list being edited: it is reset to an empty list on each show and replaced by the
    /// event's list when editing, and it is what gets saved.
    /// </summary>
    private List<SongSelectionData> songSelectionDraft;


    public static void Show(VideoEditorDataHandler dataHandler, Action onEnd)
    {
        var page = MenuPage<VideoEditorSongSelectionMenuPage>.CreateInstance(null);
        page.ShowInstance(dataHandler, onEnd);
    }

    private void ShowInstance(VideoEditorDataHandler dataHandler, Action onEnd)
    {
        onEndCallback = onEnd;
        editorDataHandler = dataHandler;
        songSelectionDraft = new List<SongSelectionData>();

        Open();

        // Check if the editor page is visible
        if (MenuPage<VideoEditorMenuPage>.Visible.Value)
        {
            if (editorDataHandler.CurrentEvent != null)
            {
                LoadEvent();
            }
            else
            {
                RefreshUI();
                MenuPage<VideoEditorMenuPage>.Instance.SetupSliders(config);
            }
        }
        else
        {
            Close();
        }
    }

    public static void Hide()
    {
        MenuPage<VideoEditorSongSelectionMenuPage>.Instance.Close();
    }

    /// <summary>
    /// Hands the draft to the song editor; that editor's result replaces the draft, updates the
    /// count and closes the song editor.
    /// </summary>
    public void SongSelectionButtonSelected()
    {
        SongSelectionEditorMenuPage.Show(songSelectionDraft, (resultData) =>
        {
            songSelectionDraft = resultData;
            RefreshUI();
            SongSelectionEditorMenuPage.Hide();
        });
    }

    private void LoadEvent()
    {
        var pauses = new List<TimeSpan>();
        for (int i = 0; i < editorDataHandler.CurrentEvent.PauseOffsets.Count; ++i)
        {
            pauses.Add(editorDataHandler.CurrentEvent.EventStart + editorDataHandler.CurrentEvent.PauseOffsets[i]);
        }

        var eventData = new VideoEditorMenuPage.EventTimingData(
            editorDataHandler.CurrentEvent.EventStart,
            editorDataHandler.CurrentEvent.EventEnd,
            TimeSpan.Zero,
            TimeSpan.Zero,
            editorDataHandler.CurrentEvent.LoopStart,
            editorDataHandler.CurrentEvent.LoopStart + editorDataHandler.CurrentEvent.LoopDuration,
            pauses
        );

        // Assigns the event's own list rather than a copy; if it is null, RefreshUI shows a count
        // of 0.
        songSelectionDraft = editorDataHandler.CurrentEvent.SongSelectionData;
        RefreshUI();

        MenuPage<VideoEditorMenuPage>.Instance.SetupSliders(config, eventData);
        MenuPage<VideoEditorMenuPage>.Instance.SetCurrentEventText(EventSongSelectionText);
    }

    public void OnSaveEventPressed()
    {
        if (MenuPage<VideoEditorMenuPage>.Visible.Value)
        {
            var eventData = MenuPage<VideoEditorMenuPage>.Instance.EventData;
            // Saves the event range, the pause times and the draft song list.
            editorDataHandler.AddSongSelectionEvent(eventData.StartTime, eventData.EndTime, eventData.PauseTimes, songSelectionDraft);

            OnDiscardEventPressed();
        }
    }

    public void OnDiscardEventPressed()
    {
        editorDataHandler.CurrentEvent = null;

        if (MenuPage<VideoEditorMenuPage>.Visible.Value)
        {
            MenuPage<VideoEditorMenuPage>.Instance.SetupSliders(VideoEditorMenuPage.SliderFlags.None);
        }

        Close();

        if (onEndCallback != null)
        {
            onEndCallback();
        }
    }

    public override void OnBackPressed()
    {
        OnDiscardEventPressed();
    }

    private void RefreshUI()
    {
        // A null draft is shown as "Songs: 0".
        var songCount = songSelectionDraft != null ? songSelectionDraft.Count : 0;
        songSelectionText.text = string.Format("Songs: {0}", songCount);
    }
}

public class VideoEditorSpectrogramMenuPage : AnimatedMenuPage<VideoEditorSpectrogramMenuPage>
{
    [SerializeField] private InputField sweepDurationInput = null;

    /// <summary>
    /// Event range plus a listen range, which is loaded from and saved as the spectrogram's draw
    /// times.
    /// </summary>
    private static VideoEditorMenuPage.SliderFlags config = VideoEditorMenuPage.SliderFlags.EventSlider | VideoEditorMenuPage.SliderFlags.ListenSlider;
    private VideoEditorDataHandler editorDataHandler;
    private Action onEndCallback;


    public static void Show(VideoEditorDataHandler dataHandler, Action onEnd)
    {
        var page = MenuPage<VideoEditorSpectrogramMenuPage>.CreateInstance(null);
        page.ShowInstance(dataHandler, onEnd);
    }

    private void ShowInstance(VideoEditorDataHandler dataHandler, Action onEnd)
    {
        onEndCallback = onEnd;
        editorDataHandler = dataHandler;

        Open();
        
        // Check if the editor page is visible
        if (MenuPage<VideoEditorMenuPage>.Visible.Value)
        {
            if (editorDataHandler.CurrentEvent != null)
            {
                LoadEvent();
            }
            else
            {
                MenuPage<VideoEditorMenuPage>.Instance.SetupSliders(config);
            }
        }
        else
        {
            Close();
        }
    }

    public static void Hide()
    {
        MenuPage<VideoEditorSpectrogramMenuPage>.Instance.Close();
    }

    private void LoadEvent()
    {
        // Checks visibility again; when the editor page is hidden, only the unavailable-click
        // sound plays.
        if (MenuPage<VideoEditorMenuPage>.Visible.Value)
        {
            // The third and fourth values are the spectrogram's time range, read back on save as
            // DrawStart and DrawEnd.
            var eventData = new VideoEditorMenuPage.EventTimingData(
                editorDataHandler.CurrentEvent.EventStart,
                editorDataHandler.CurrentEvent.EventEnd,
                editorDataHandler.CurrentEvent.SpectrogramData.TimeStart,
                editorDataHandler.CurrentEvent.SpectrogramData.TimeEnd
            );

            sweepDurationInput.text = editorDataHandler.CurrentEvent.SpectrogramData.SweepDuration.ToSeconds().ToString();

            MenuPage<VideoEditorMenuPage>.Instance.SetupSliders(config, eventData);
            MenuPage<VideoEditorMenuPage>.Instance.SetCurrentEventText("Spectrogram");
        }
        else
        {
            PlayWrongSound();
        }
    }

    public void OnSaveEventPressed()
    {
        if (MenuPage<VideoEditorMenuPage>.Visible.Value)
        {
            var eventData = MenuPage<VideoEditorMenuPage>.Instance.EventData;

            // Unparsable text leaves sweepDuration at 0, so a zero sweep is saved.
            float.TryParse(sweepDurationInput.text, out float sweepDuration);

            editorDataHandler.AddSpectrogramEvent(
                eventData.StartTime,
                eventData.EndTime,
                eventData.DrawStart,
                eventData.DrawEnd,
                TimeSpan.FromSeconds(sweepDuration)
            );

            OnDiscardEventPressed();
        }
    }

    public void OnDiscardEventPressed()
    {
        editorDataHandler.CurrentEvent = null;

        if (MenuPage<VideoEditorMenuPage>.Visible.Value)
        {
            MenuPage<VideoEditorMenuPage>.Instance.SetupSliders(VideoEditorMenuPage.SliderFlags.None);
        }

        Close();

        if (onEndCallback != null)
        {
            onEndCallback();
        }
    }

    public override void OnBackPressed()
    {
        OnDiscardEventPressed();
    }

    private void PlayWrongSound()
    {
        MenuSounds.Play(MenuSounds.Sound.BUTTON_CLICK_NOT_AVAILABLE, 0.8f);
    }
}
