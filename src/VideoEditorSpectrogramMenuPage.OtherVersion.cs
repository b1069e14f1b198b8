/*
 * Edits a spectrogram event of the video editor, using the event and listen sliders plus a sweep
 * duration typed as text. It closes at once if the video editor is hidden, and it loads the
 * handler's CurrentEvent into the sliders when there is one. Saving stores the slider times
 * together with the parsed sweep duration. Save, discard and back all clear CurrentEvent, reset
 * the sliders, close the page and run the end callback.
 */
using LanleTor.Piper.UI;
using LanleTor.Piper.UI.MusicCreationInterface;
using UnityEngine;
using UnityEngine.UI;

public class VideoEditorSpectrogramMenuPage : AnimatedMenuPage<VideoEditorSpectrogramMenuPage>
{
    #region DrasarenSerialized

    [SerializeField] private InputField sweepDurationInput;

    #endregion

    /// <summary>
    /// Only the event range and the listen range are shown for this event type.
    /// </summary>
    static VideoEditorMenuPage.EditorConfigType config =
        VideoEditorMenuPage.EditorConfigType.EventSlider
      | VideoEditorMenuPage.EditorConfigType.ListenSlider;

    VideoEditorDataHandler editorDataHandler;

    System.Action onEndCallback;


    public static void Show(VideoEditorDataHandler editorData, System.Action onEnd)
    {
        MenuPage<VideoEditorSpectrogramMenuPage>.CreateInstance();
        MenuPage<VideoEditorSpectrogramMenuPage>.Instance.ShowInstance(editorData, onEnd);
    }

    void ShowInstance(VideoEditorDataHandler editorData, System.Action onEnd)
    {
        onEndCallback = onEnd;
        editorDataHandler = editorData;

        Open();
        if (MenuPage<VideoEditorMenuPage>.Visible.Value == true)
        {
            if (editorDataHandler.CurrentEvent != null)
            {
                LoadEvent();
            }
            else
            {
                MenuPage<VideoEditorMenuPage>.Instance.SetupSliders(config, null);     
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

    void LoadEvent()
    {
        if (MenuPage<VideoEditorMenuPage>.Visible.Value == true)
        {
            // The spectrogram's TimeStart and TimeEnd fill the third and fourth values, which
            // saving reads back as DrawStart and DrawEnd. The loop values are zero and there are
            // no pauses.
            VideoEditorMenuPage.EditorEventData data = new VideoEditorMenuPage.EditorEventData(
                                                            editorDataHandler.CurrentEvent.EventStart,
                                                            editorDataHandler.CurrentEvent.EventEnd,
                                                            editorDataHandler.CurrentEvent.SpectrogramData.TimeStart,
                                                            editorDataHandler.CurrentEvent.SpectrogramData.TimeEnd,
                                                            0,
                                                            0,
                                                            null);

            sweepDurationInput.text = editorDataHandler.CurrentEvent.SpectrogramData.SweepDuration.ToString();

            MenuPage<VideoEditorMenuPage>.Instance.SetupSliders(config, data);
            MenuPage<VideoEditorMenuPage>.Instance.SetCurrentEventText("Spectrogram");
        }
        else
        {
            // If the editor page is hidden, loading is refused and an unavailable-click sound
            // plays instead.
            PlayWrongSound();
        }
    }

    public void OnSaveEventPressed()
    {
        if (MenuPage<VideoEditorMenuPage>.Visible.Value == true)
        {
            VideoEditorMenuPage.EditorEventData data = MenuPage<VideoEditorMenuPage>.Instance.EventData;

            float sweepDuration = 0.0f;
            // Text that does not parse as a float saves a sweep duration of 0, since TryParse sets
            // its output to zero on failure.
            float.TryParse(sweepDurationInput.text, out sweepDuration);
            editorDataHandler.AddSpectrogramEvent(data.StartTime, data.EndTime, data.DrawStart, data.DrawEnd, sweepDuration);

            OnDiscardEventPressed();
        }
    }
    public void OnDiscardEventPressed()
    {
        editorDataHandler.CurrentEvent = null;

        if (MenuPage<VideoEditorMenuPage>.Visible.Value == true)
        {
            MenuPage<VideoEditorMenuPage>.Instance.SetupSliders(VideoEditorMenuPage.EditorConfigType.None, null);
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

    void PlayWrongSound()
    {
        UISounds.PlayUI_SFX_Generic(UISounds.RegisteredClip.BUTTON_CLICK_NOT_AVAILABLE, 0.8f, false);
    }
}
