/*
 * Edits one chase-the-note value: a type, a midi value whose meaning follows the type, a duration
 * and, in harmony popups, an offset. ShowInstance either creates a new value of type Invalid or
 * fills the inputs from the given one, and remembers its type so back can restore it. Apply
 * validates the inputs, writes them into that same instance and passes the title and instance to
 * the callback; back passes (empty, null) instead. SetMidiInfoType changes the value's Type
 * immediately, before any Apply.
 */
#region Using Directives

using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

#endregion
/// <summary>
/// Popup for configuring a single chase the note step: midi value type, value, duration and harmony offset.
/// </summary>
public class VideoEditorChaseNotePopupMenuPage : AnimatedMenuPage<VideoEditorChaseNotePopupMenuPage>
{
    [Header("Popup Components")]
    [SerializeField] Text noteCreated = null;
    [SerializeField] Text midiConfigTitleLabel = null;
    [SerializeField] Text midiConfigPlaceholderLabel = null;
    [SerializeField] InputField midiConfigInput = null;
    [SerializeField] InputField durationInput = null;
    [SerializeField] InputField harmonyInput = null;

    Action<string, TrainingPianoRollMidiValue> onActionCallback;
    TrainingPianoRollMidiValue currentMidiInfo;
    /// <summary>
    /// When false, the harmony input is not parsed and HarmonyOffset is written as 0.
    /// </summary>
    bool isHarmony;
    /// <summary>
    /// Type at open, restored on back because SetMidiInfoType edits the live instance.
    /// </summary>
    GridPositionMode loadedType;

    #region Open/Close
    public static void Show(TrainingPianoRollMidiValue info, bool harmonyPopup, Action<string, TrainingPianoRollMidiValue> callback)
    {
        VideoEditorChaseNotePopupMenuPage menu = MenuPage<VideoEditorChaseNotePopupMenuPage>.CreateInstance();
        menu.ShowInstance(info, harmonyPopup, callback);
    }

    void ShowInstance(TrainingPianoRollMidiValue info, bool harmonyPopup, Action<string, TrainingPianoRollMidiValue> callback)
    {
        isHarmony = harmonyPopup;
        if (info == null)
        {
            // A new value starts as Invalid, so Apply rejects it until a type is chosen.
            currentMidiInfo = new TrainingPianoRollMidiValue();
            currentMidiInfo.Type = GridPositionMode.Invalid;
        }
        else
        {
            currentMidiInfo = info;
            // A given value is edited in place, so the caller's object changes with it.
            midiConfigInput.text = VideoEditorChaseNoteEventMenuPage.GetMidiValue(currentMidiInfo).ToString();
            durationInput.text = currentMidiInfo.Duration.ToString();
            // Setting the type also refreshes the title and input labels from the text just
            // loaded.
            SetMidiInfoType((int)currentMidiInfo.Type);
            harmonyInput.text = currentMidiInfo.HarmonyOffset.ToString();
        }
        loadedType = currentMidiInfo.Type;
        onActionCallback = callback;

        Open();
    }

    public override void OnBackPressed()
    {
        // Undoes a type picked here, then reports (empty, null) so the event page drops its
        // selected note.
        currentMidiInfo.Type = loadedType;
        if (onActionCallback != null) onActionCallback(string.Empty, null);
        base.OnBackPressed();
    }

    #endregion

    #region Interface
    public void Apply()
    {
        // Types, see if they are convertible to float for sanity check
        if (currentMidiInfo.Type == GridPositionMode.Invalid)
        {
            InteractiveVideosService.defaultPlaySound();
            return;
        }

        float midi = 0;
        if (!float.TryParse(midiConfigInput.text, out midi))
        {
            InteractiveVideosService.defaultPlaySound();
            return;
        }

        float duration = 0;
        // The duration must parse and be positive; "0" and "-1" are both rejected with the
        // unavailable sound.
        if (!float.TryParse(durationInput.text, out duration) || duration <= 0)
        {
            InteractiveVideosService.defaultPlaySound();
            return;
        }

        int harmony = 0;
        // Parsed only in harmony popups; otherwise harmony stays 0.
        if (isHarmony && !int.TryParse(harmonyInput.text, out harmony))
        {
            InteractiveVideosService.defaultPlaySound();
            return;
        }

        // Everything is fine, go for it!
        UpdateNoteText();
        SetupNote(duration, midi, harmony);

        if (onActionCallback != null) onActionCallback(noteCreated.text, currentMidiInfo);
        Close();
    }

    void SetupNote(float duration, float mode, int harmony)
    {
        currentMidiInfo.Duration = duration;
        // Overwritten even in non-harmony popups, where harmony is 0.
        currentMidiInfo.HarmonyOffset = harmony;
        switch (currentMidiInfo.Type)
        {
            case GridPositionMode.OffsetFromBase:
            case GridPositionMode.OffsetFromMiddle:
            case GridPositionMode.OffsetFromTop:
            case GridPositionMode.OffsetFromBestC:
                // Offset and absolute types store whole numbers: FloorToInt rounds down, so 2.9
                // becomes 2 and -2.1 becomes -3. Normalized keeps the float.
                currentMidiInfo.MidiOffset = Mathf.FloorToInt(mode);
                break;
            case GridPositionMode.Absolute:
                currentMidiInfo.MidiValue = Mathf.FloorToInt(mode);
                break;
            case GridPositionMode.Normalized:
                currentMidiInfo.NormalizedOffset = mode;
                break;
        }
    }

    public void SetMidiInfoType(int type)
    {
        // The int is cast straight to GridPositionMode. The title and the input labels follow the new
        // type.
        currentMidiInfo.Type = (GridPositionMode)type;
        UpdateNoteText();
        UpdateMidiConfigText();
    }

    public void UpdateNoteText()
    {
        string type = currentMidiInfo.Type != GridPositionMode.Invalid ? currentMidiInfo.Type.ToString() : string.Empty;
        noteCreated.text = string.Format("{0}, {1}, {2}, H:{3}", type, midiConfigInput.text, durationInput.text, harmonyInput.text);
    }
    #endregion

    #region Other Methods
    void UpdateMidiConfigText()
    {
        // Invalid or an unlisted type leaves the labels and content type as they were.
        switch (currentMidiInfo.Type)
        {
            case GridPositionMode.OffsetFromBase:
            case GridPositionMode.OffsetFromMiddle:
            case GridPositionMode.OffsetFromTop:
            case GridPositionMode.OffsetFromBestC:
                midiConfigTitleLabel.text = "Midi offset";
                midiConfigPlaceholderLabel.text = "Enter offset";
                // Integer input for offsets and absolute values matches the flooring in SetupNote.
                midiConfigInput.contentType = InputField.ContentType.IntegerNumber;
                break;
            case GridPositionMode.Absolute:
                midiConfigTitleLabel.text = "Midi value";
                midiConfigPlaceholderLabel.text = "Enter midi";
                midiConfigInput.contentType = InputField.ContentType.IntegerNumber;
                break;
            case GridPositionMode.Normalized:
                midiConfigTitleLabel.text = "Normalized value";
                midiConfigPlaceholderLabel.text = "Enter value";
                midiConfigInput.contentType = InputField.ContentType.DecimalNumber;
                break;
        }        
    }
    #endregion
}
