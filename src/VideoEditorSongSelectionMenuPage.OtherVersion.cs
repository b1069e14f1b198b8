/*
 * Edits a song-selection event of the video editor. When shown, it needs the video editor page to
 * be visible and closes itself otherwise. With a CurrentEvent on the handler, it loads that
 * event's times and song list into the editor sliders; without one, it starts with no draft. The
 * song list is edited in a separate page that returns the new list, and saving stores the draft
 * together with the sliders' event times through the handler. Saving and discarding both clear
 * CurrentEvent, reset the sliders, close the page and run the end callback.
 */
using System.Collections.Generic;
using LanleTor.Piper.UI;
using LanleTor.Piper.UI.MusicCreationInterface;
using UnityEngine;
using UnityEngine.UI;

public class VideoEditorSongSelectionMenuPage : AnimatedMenuPage<VideoEditorSongSelectionMenuPage>
{
    #region DrasarenSerialized

    [SerializeField] private Text songSelectionText;

    #endregion

    const string EventSongSelectionText = "Song Selection";

    /// <summary>
    /// Sliders this event type uses: event range, loop range and pause handles.
    /// </summary>
    static VideoEditorMenuPage.EditorConfigType config =
        VideoEditorMenuPage.EditorConfigType.EventSlider
      | VideoEditorMenuPage.EditorConfigType.LoopSlider
      | VideoEditorMenuPage.EditorConfigType.PauseHandler;

    VideoEditorDataHandler editorDataHandler;

    System.Action onEndCallback;

    /// <summary>
    /// Working song list; null means none chosen yet and counts as zero songs in the label.
    /// </summary>
    List<SongInstrument> songSelectionDraft;

    public static void Show(VideoEditorDataHandler editorData, System.Action onEnd)
    {
        MenuPage<VideoEditorSongSelectionMenuPage>.CreateInstance();
        MenuPage<VideoEditorSongSelectionMenuPage>.Instance.ShowInstance(editorData, onEnd);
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
                songSelectionDraft = null;
                RefreshUI();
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
        MenuPage<VideoEditorSongSelectionMenuPage>.Instance.Close();
    }

    public void SongSelectionButtonSelected()
    {
        // A draft is created on first use, so the song editor page always receives a list.
        if (songSelectionDraft == null)
        {
            songSelectionDraft = new List<SongInstrument>();
        }
        // The returned list replaces the draft, the label is refreshed and the song editor page is
        // hidden.
        SongSelectionEditorMenuPage.Show(songSelectionDraft, songSelection => {
            songSelectionDraft = songSelection;
            RefreshUI();
            SongSelectionEditorMenuPage.Hide();
        });
    }

    void LoadEvent()
    {
        List<float> pausesStart = new List<float>();
        // Pause offsets are stored relative to EventStart and turned into absolute times for the
        // sliders, e.g. start 10 with offsets 1.5 and 4 gives pauses at 11.5 and 14.
        for (int i = 0; i < editorDataHandler.CurrentEvent.PauseOffsets.Count; ++i)
        {
            pausesStart.Add(editorDataHandler.CurrentEvent.EventStart + editorDataHandler.CurrentEvent.PauseOffsets[i]);
        }

        // The third and fourth values are zero for this event type. The loop end is LoopStart plus
        // LoopDuration, e.g. 20 and 5 give 25.
        VideoEditorMenuPage.EditorEventData data = new VideoEditorMenuPage.EditorEventData(
                                                        editorDataHandler.CurrentEvent.EventStart,
                                                        editorDataHandler.CurrentEvent.EventEnd,
                                                        0,
                                                        0,
                                                        editorDataHandler.CurrentEvent.LoopStart,
                                                        editorDataHandler.CurrentEvent.LoopStart + editorDataHandler.CurrentEvent.LoopDuration,
                                                        pausesStart);

        songSelectionDraft = editorDataHandler.CurrentEvent.SongSelectionData;
        RefreshUI();
        MenuPage<VideoEditorMenuPage>.Instance.SetupSliders(config, data);
        MenuPage<VideoEditorMenuPage>.Instance.SetCurrentEventText(EventSongSelectionText);
    }

    public void OnSaveEventPressed()
    {
        if (MenuPage<VideoEditorMenuPage>.Visible.Value == true)
        {
            VideoEditorMenuPage.EditorEventData data = MenuPage<VideoEditorMenuPage>.Instance.EventData;
            // The handler receives the times as the sliders currently show them, not the values
            // that were loaded.
            editorDataHandler.AddSongSelectionEvent(data.StartTime, data.EndTime, data.PauseTimes, songSelectionDraft);
            OnDiscardEventPressed();
        }
    }
    public void OnDiscardEventPressed()
    {
        // Clearing CurrentEvent means the next event page shown starts empty unless Edit sets an
        // event again.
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
        // Back behaves as discard, so leaving drops unsaved changes and still runs the end
        // callback.
        OnDiscardEventPressed();
    }

    void RefreshUI()
    {
        int numSongs = songSelectionDraft == null ? 0 : songSelectionDraft.Count;
        songSelectionText.text = string.Format("Songs: {0}", numSongs);
    }
}
