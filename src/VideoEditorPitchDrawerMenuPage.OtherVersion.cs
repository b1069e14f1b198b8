/*
 * Edits a pitch drawer event on the shared editor sliders: the event range and a drawing range,
 * with no loop or pauses. ShowInstance opens the page and, if the editor page is visible, loads
 * the current event's times into the sliders, or shows empty sliders when there is no current
 * event. Save writes the slider values back through the data handler and then runs the discard
 * path. That path clears the current event, resets the sliders, closes the page and fires the end
 * callback.
 */
using System;
using UnityEngine;

public class VideoEditorPitchDrawerMenuPage : AnimatedMenuPage<VideoEditorPitchDrawerMenuPage>
{
    /// <summary>
    /// Only the event and listen sliders are shown; there are no loop or pause controls.
    /// </summary>
    static VideoEditorMenuPage.ConfigFlags config = VideoEditorMenuPage.ConfigFlags.EventSlider |
                                                    VideoEditorMenuPage.ConfigFlags.ListenSlider;

    private VideoEditorDataHandler editorDataHandler;
    private Action     onEndCallback;

    public static void Show(VideoEditorDataHandler localEditorDataHandler, Action onEnd)
    {
        // Create instance if it doesn't exist
        CreateInstance();
        Instance.ShowInstance(localEditorDataHandler, onEnd);
    }

    void ShowInstance(VideoEditorDataHandler localEditorDataHandler, Action onEnd)
    {
        onEndCallback = onEnd;
        editorDataHandler = localEditorDataHandler;

        // Open runs first, so when the editor page is hidden this page closes straight after
        // opening.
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
        // Setup sliders
        VideoEditorMenuPage.EventData data = new VideoEditorMenuPage.EventData(editorDataHandler.CurrentEvent.EventStart,
                                                                               editorDataHandler.CurrentEvent.EventEnd,
                                                                               editorDataHandler.CurrentEvent.PitchDrawingData.TimeStart,
                                                                               editorDataHandler.CurrentEvent.PitchDrawingData.TimeEnd,
                                                                               0, 0, null);

        // The loop values are zero and the pause list is null because this event type has neither.
        VideoEditorMenuPage.Instance.SetupSliders(config, data);
        VideoEditorMenuPage.Instance.SetCurrentEventText("Pitch Drawer");
    }

    public void OnSaveEventPressed()
    {
        if (VideoEditorMenuPage.Visible.Value)
        {
            VideoEditorMenuPage.EventData      data   = VideoEditorMenuPage.Instance.EventData;
            editorDataHandler.SavePitchDrawerTimes(data.StartTime, data.EndTime, data.DrawStart, data.DrawEnd);
            // The discard path runs only after the times are written, so the current event is
            // cleared last.
            OnDiscardEventPressed();

        }
    }

    public void OnDiscardEventPressed()
    {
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
