/*
 * Edits a chase-the-note event: a panel with one button per note value, plus the timing sliders on
 * VideoEditorMenuPage. ShowInstance resets the note lists, then either loads the handler's current
 * event or sets up empty sliders, and closes at once if the editor page is not visible. Each note
 * is edited in VideoEditorChaseNotePopupMenuPage, whose result returns to AddNote, which either
 * adds a button or retitles the one for the note being modified. Saving hands the start, end,
 * pause times and the flat note array to the data handler, then follows the same path as discard.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

#endregion
/// <summary>
/// Interactive video editor page for a chase the note event: the list of note steps and the event sliders.
/// </summary>
public class VideoEditorChaseNoteEventMenuPage : AnimatedMenuPage<VideoEditorChaseNoteEventMenuPage>
{
    [SerializeField] RectTransform buttonsPanel = null;
    [SerializeField] Button buttonPrefab = null;

    VideoEditorDataHandler editorDataHandler;
    Action onEndCallback;
    /// <summary>
    /// buttonsCreated[i] is the button for midiInfo[i]; CreateNoteButton appends to both together
    /// and nothing removes from either.
    /// </summary>
    List<Button> buttonsCreated;
    List<TrainingPianoRollMidiValue> midiInfo;
    /// <summary>
    /// The note being modified, set by ModifyNote before the popup opens and reset to null by
    /// AddNote; null means the next popup result is a new note.
    /// </summary>
    TrainingPianoRollMidiValue currentMidiInfo;

    /// <summary>
    /// The slider setup for this event kind: the event range slider and the pause handles.
    /// </summary>
    readonly static VideoEditorMenuPage.SliderFlags config =  VideoEditorMenuPage.SliderFlags.EventSlider | 
                                                                 VideoEditorMenuPage.SliderFlags.PauseHandler;

    #region Open/Close
    /// <summary> Show the page if not already showing. </summary>
    public static void Show(VideoEditorDataHandler dataHandler, Action onCloseCallback)
    {
        VideoEditorChaseNoteEventMenuPage menu = MenuPage<VideoEditorChaseNoteEventMenuPage>.CreateInstance();
        menu.ShowInstance(dataHandler, onCloseCallback);
    }

    /// <summary> Show internal implementation. </summary>
    void ShowInstance(VideoEditorDataHandler dataHandler, Action callback)
    {
        // Fresh lists on each show, so button indices start again from zero.
        buttonsCreated = new List<Button>();
        midiInfo = new List<TrainingPianoRollMidiValue>();
        onEndCallback = callback;
        editorDataHandler = dataHandler;
        Open();

        if (VideoEditorMenuPage.Visible.Value)
        {
            // If there's data edit it, otherwise configure menu.
            if (editorDataHandler.CurrentEvent != null) LoadEvent();
            else VideoEditorMenuPage.Instance.SetupSliders(config);
        }
        else
        {
            Close();
        }
    }

    public static void Hide()
    {
        MenuPage<VideoEditorChaseNoteEventMenuPage>.Instance.Close();
    }
    #endregion

    #region Interface
    // event methods
    public static float GetMidiValue(TrainingPianoRollMidiValue information)
    {
        // Only the field matching the type is read; Invalid and any other type fall through to 0.
        // Example: Absolute with MidiValue 60 returns 60, whatever the offset fields hold.
        float ret = 0f;

        switch (information.Type)
        {
            case GridPositionMode.OffsetFromBase:
            case GridPositionMode.OffsetFromMiddle:
            case GridPositionMode.OffsetFromTop:
            case GridPositionMode.OffsetFromBestC:
                ret = information.MidiOffset;
                break;
            case GridPositionMode.Absolute:
                ret = information.MidiValue;
                break;
            case GridPositionMode.Normalized:
                ret = information.NormalizedOffset;
                break;
        }

        return ret;
    }

    public void ShowPopup()
    {
        // Passes false for harmonyPopup, so the popup neither parses nor requires a harmony value
        // and writes HarmonyOffset as 0.
        VideoEditorChaseNotePopupMenuPage.Show(currentMidiInfo, false, AddNote);
    }

    public void AddNote(string title, TrainingPianoRollMidiValue info)
    {
        // A null info comes from the popup's back press; clearing the selection makes the next
        // plain ShowPopup count as a new note.
        if (info == null)
        {
            currentMidiInfo = null;
            return;
        }

        // Read before currentMidiInfo is overwritten: null means the popup was opened to add, a
        // set value means ModifyNote opened it.
        var newNote = currentMidiInfo == null;
        currentMidiInfo = info;

        if (newNote) CreateNoteButton(title);
        else UpdateNoteButton(title);

        // Cleared so a later ShowPopup without ModifyNote opens an empty popup.
        currentMidiInfo = null;
    }

    void CreateNoteButton(string title)
    {
        Button noteButton = buttonsPanel.InstantiateAndPrepare(buttonPrefab);
        noteButton.GetComponentInChildren<Text>().text = title;
        // The index is captured per button, so each click modifies its own midiInfo entry; the
        // third button created captures 2.
        var index = buttonsCreated.Count;
        noteButton.onClick.AddListener(() => ModifyNote(index));
        buttonsCreated.Add(noteButton);
        midiInfo.Add(currentMidiInfo);
    }

    void UpdateNoteButton(string title)
    {
        // Finds the entry for the note being modified; the popup returns the same instance
        // ModifyNote handed it.
        var index = midiInfo.IndexOf(currentMidiInfo);
        var noteButton = buttonsCreated[index];
        noteButton.GetComponentInChildren<Text>().text = title;
    }

    public void ModifyNote(int index)
    {
        // Ignores indices past the end of midiInfo.
        if (index < midiInfo.Count)
        {
            currentMidiInfo = midiInfo[index];
            ShowPopup();
        }
    }

    void LoadEvent()
    {
        // Sliders positioning
        List<TimeSpan> pausePositions = new List<TimeSpan>();
        // Pause offsets are relative to EventStart, while the sliders take absolute times: a start
        // of 10 s with an offset of 2 s puts a handle at 12 s.
        for (int i = 0; i < editorDataHandler.CurrentEvent.PauseOffsets.Count; i++)
        {
            pausePositions.Add(editorDataHandler.CurrentEvent.EventStart + editorDataHandler.CurrentEvent.PauseOffsets[i]);
        }

        // If it is visible we set the times (if not then we are in VideoEditor so we can't continue configuring this event)
        if (VideoEditorMenuPage.Visible.Value)
        {
            // Loading data into the menu
            VideoEditorMenuPage.EventTimingData eventData = new VideoEditorMenuPage.EventTimingData(editorDataHandler.CurrentEvent.EventStart,
                                                                                        editorDataHandler.CurrentEvent.EventEnd,
                                                                                        TimeSpan.Zero,
                                                                                        TimeSpan.Zero,
                                                                                        TimeSpan.Zero,
                                                                                        TimeSpan.Zero,
                                                                                        pausePositions);

            // Note buttons are built only on this visible branch, so the list stays empty
            // otherwise.
            LoadButtons();
            VideoEditorMenuPage.Instance.SetupSliders(VideoEditorChaseNoteEventMenuPage.config, eventData);
            VideoEditorMenuPage.Instance.SetCurrentEventText(InteractiveVideosService.EventChaseTheNoteText);
        }
        else
        {
            // Reached only when the editor page is hidden; it just plays the unavailable sound.
            PlayWrongSound();
        }
    }

    void LoadButtons()
    {
        // Steps are flattened. Every TrainingPianoRollMidiValue of every step becomes one button, and saving
        // passes back one flat array.
        for (int i = 0; i < editorDataHandler.CurrentEvent.ChaseNote.Steps.Count; i++)
        {
            TrainingPianoRollStepVisualization step = editorDataHandler.CurrentEvent.ChaseNote.Steps[i];
            for (int j = 0; j < step.MidiInfo.Count; j++)
            {
                TrainingPianoRollMidiValue info = step.MidiInfo[j];
                float value = GetMidiValue(info);
                // An Invalid type shows as empty, so an Absolute note of 60 with duration 0.5 is
                // titled "Absolute, 60, 0.5".
                string type = info.Type != GridPositionMode.Invalid ? info.Type.ToString() : string.Empty;
                string noteInfo = string.Format("{0}, {1}, {2}", type, value, info.Duration);
                // With currentMidiInfo null, each call takes the new-note path and gets its own
                // button.
                AddNote(noteInfo, info);
            }
        }
    }
    #endregion

    #region Event Buttons Callbacks
    public void OnSaveEventPressed()
    {
        if (VideoEditorMenuPage.Visible.Value)
        {
            // Get data from menu
            VideoEditorMenuPage.EventTimingData data = VideoEditorMenuPage.Instance.EventData;

            // Save it
            editorDataHandler.SetChaseTheNoteData(data.StartTime, data.EndTime, data.PauseTimes, midiInfo.ToArray());
            // Saving reuses the discard path to clear CurrentEvent, reset the sliders, close and
            // run the end callback.
            OnDiscardEventPressed();
        }
    }

    public void OnDiscardEventPressed()
    {
        // With CurrentEvent cleared, the next Show finds no data and sets up empty sliders.
        editorDataHandler.CurrentEvent = null;

        if (VideoEditorMenuPage.Visible.Value)
        {
            VideoEditorMenuPage.Instance.SetupSliders(VideoEditorMenuPage.SliderFlags.None);
        }

        Close();

        if (onEndCallback != null) onEndCallback();
    }
    #endregion

    #region Back-infrastructure
    public override void OnBackPressed()
    {
        // Back counts as discard: unsaved notes and slider changes are dropped.
        OnDiscardEventPressed();
    }
    #endregion
    #region Other Methods
    void PlayWrongSound()
    {
        MenuSounds.Play(MenuSounds.Sound.BUTTON_CLICK_NOT_AVAILABLE, 0.8f);
    }
    #endregion
}
