/*
 * Edits a pitch range test event: an event range, a loop range and pause markers on the shared
 * editor sliders. ShowInstance opens the page and loads the current event if there is one, or
 * leaves the sliders empty; it closes straight away when the editor page is hidden. Save passes
 * the slider values to the data handler's pitch range challenge save and then discards. Discarding
 * clears the current event, resets the sliders to none, closes the page and fires the end
 * callback.
 */
using System;
using UnityEngine;

public class VideoEditorPitchTestMenuPage : AnimatedMenuPage<VideoEditorPitchTestMenuPage>
{
    static VideoEditorMenuPage.ConfigFlags config = VideoEditorMenuPage.ConfigFlags.EventSlider |
                                                    VideoEditorMenuPage.ConfigFlags.LoopSlider |
                                                    VideoEditorMenuPage.ConfigFlags.PauseHandler;

    private VideoEditorDataHandler editorDataHandler;
    private Action                 onEndCallback;

    public static void Show(VideoEditorDataHandler localEditorDataHandler, Action onEnd)
    {
        CreateInstance();
        Instance.ShowInstance(localEditorDataHandler, onEnd);
    }

    void ShowInstance(VideoEditorDataHandler localEditorDataHandler, Action onEnd)
    {
        onEndCallback     = onEnd;
        editorDataHandler = localEditorDataHandler;

        Open();

        if (VideoEditorMenuPage.Visible.Value)
        {
            if (editorDataHandler.CurrentEvent != null)
            {
                LoadEvent();
            }
            else
            {
                VideoEditorMenuPage.Instance.SetupSliders(config, null);
            }
        }
        else
        {
            Close();
        }
    }

    public static void Hide()
    {
        Instance.Close();
    }

    void LoadEvent()
    {
        // Setup pause
        // Convert from local values to global ones
        var pauses = new System.Collections.Generic.List<float>();
        // Offsets are stored relative to the event start: a start of 20 with an offset of 1.5
        // gives a pause marker at 21.5.
        for (int i = 0; i < editorDataHandler.CurrentEvent.PauseOffsets.Count; i++)
        {
            pauses.Add(editorDataHandler.CurrentEvent.EventStart + editorDataHandler.CurrentEvent.PauseOffsets[i]);
        }

        // Setup sliders
        VideoEditorMenuPage.EventData data = new VideoEditorMenuPage.EventData(editorDataHandler.CurrentEvent.EventStart,
                                                                               editorDataHandler.CurrentEvent.EventEnd,
                                                                               0, 0,
                                                                               editorDataHandler.CurrentEvent.LoopStart,
                                                                               editorDataHandler.CurrentEvent.LoopStart + editorDataHandler.CurrentEvent.LoopDuration,
                                                                               pauses);

        // The loop end is passed as start plus duration, so 5 and 2 give 7. The positions the
        // pitch drawer page fills with drawing times are zero here.
        VideoEditorMenuPage.Instance.SetupSliders(config, data);
        VideoEditorMenuPage.Instance.SetCurrentEventText("Pitch Range Test");
    }

    public void OnSaveEventPressed()
    {
        if (VideoEditorMenuPage.Visible.Value)
        {
            VideoEditorMenuPage.EventData      data   = VideoEditorMenuPage.Instance.EventData;
            // Pause and loop values are read back in the absolute times the sliders hold.
            editorDataHandler.SavePitchRangeChallenge(data.StartTime, data.EndTime, data.PauseTimes, data.LoopStart, data.LoopEnd);
            OnDiscardEventPressed();
        }
    }

    public void OnDiscardEventPressed()
    {
        // With the current event cleared, the next ShowInstance given this handler finds none and
        // starts with empty sliders.
        editorDataHandler.CurrentEvent = null;
        if (VideoEditorMenuPage.Visible.Value)
        {
            VideoEditorMenuPage.Instance.SetupSliders(VideoEditorMenuPage.ConfigFlags.None, null);
        }

        Close();

        if (onEndCallback != null)
        {
            onEndCallback();
        }
    }

    public override void OnBackPressed()
    {
        // Back discards without saving.
        OnDiscardEventPressed();
    }
}
