/*
 * Presents backing-track actions as buttons: auto align, manual sync, edit, and chord and melody
 * transcription. Each click raises the matching editor action through TriggerEditorAction and
 * closes the popup. Click handlers are attached in Awake, while the manual sync switch listener is
 * attached only after a short coroutine delay. The base class reports which actions are enabled
 * through OnActionActiveToggled, and the popup mirrors that onto its buttons. ShowNoteAndClose
 * swaps the buttons for a brief message and then closes.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BackingTrackPopup : PositionedPopup
{
    /// <summary>
    /// Seconds Awake waits before listening to the manual sync switch, so slides that finish before
    /// then raise no action.
    /// </summary>
    private const float SwitchListenerDelay = 0.3f;

    [SerializeField]
    private Transform noteContent;
    [SerializeField]
    private Text noteText;

    [SerializeField]
    private Switch manualSyncSwitch;
    [SerializeField]
    private ActionButton autoSyncButton;
    [SerializeField]
    private ActionButton manualSyncButton;
    [SerializeField]
    private ActionButton editBackingTrackButton;
    [SerializeField]
    private ActionButton transcribeChordsButton;
    [SerializeField]
    private ActionButton transcribeMelodyButton;

    private const float TextFadeTime = 0.3f;
    private const float PopupAutoCloseTime = 1.2f;

    /// <summary>
    /// Set in Awake to the most recently awakened popup, and null until one has awakened.
    /// </summary>
    public static BackingTrackPopup Instance { get; private set; }

    public void SetManualSyncActive(bool active, bool animated = true)
    {
        if (animated)
        {
            manualSyncSwitch.Value = active;
        }
        else
        {
            // The non-animated path goes through SetValueSilent rather than the Value setter used
            // when animated.
            manualSyncSwitch.SetValueSilent(active, false);
        }
    }

    public void SetMelodyTranscriptionVisible(bool visible)
    {
        transcribeMelodyButton.gameObject.SetActive(visible);
    }

    protected override void Awake()
    {
        base.Awake();

        Instance = this;

        // The chord button reads "Detect " followed by the instrument type string for chords.
        transcribeChordsButton.SetText(string.Format("Detect {0}", VibrationHelpers.GetInstrumentTypeString(MusicTyping.ChordContours.Chords)));

        StartCoroutine(SetUpSyncSwitchDelayed());

        AddBackingTrackEventTriggers();
    }
    
    private void OnManualSyncButtonClick()
    {
        // The button only toggles the switch; the manual align action itself is raised from
        // OnManualSyncSlideFinished.
        manualSyncSwitch.Value = !manualSyncSwitch.Value;
    }
    
    private void OnManualSyncSlideFinished(bool active)
    {
        // Raises manual align whichever way the switch ended, since the active flag is not read.
        TriggerEditorAction(EditorAction.ManualAlign);
        Close();
    }
    
    private void OnAutoAlignClick()
    {
        TriggerEditorAction(EditorAction.AutoAlign);
        Close();
    }
    
    private void OnEditBackingTrackClick()
    {
        TriggerEditorAction(EditorAction.EditBackingTrack);
        Close();
    }
    
    private void OnTranscribeChordsClick()
    {
        TriggerEditorAction(EditorAction.TranscribeChords);
        Close();
    }
    
    private void OnTranscribeMelodyClick()
    {
        TriggerEditorAction(EditorAction.TranscribeMelody);
        Close();
    }
    
    public void ShowNoteAndClose(string note)
    {
        content.gameObject.SetActive(false);
        noteContent.gameObject.SetActive(true);

        // The note fades in over 0.3 seconds while its text is set in the same frame; the popup
        // closes 1.2 seconds later.
        noteText.DOFade(1, TextFadeTime);
        noteText.text = note;

        this.DelayedCall(PopupAutoCloseTime, Close);
    }

    protected override void OnActionActiveToggled(EditorAction action, bool value)
    {
        // Actions without a button here are ignored.
        switch (action)
        {
            case EditorAction.AutoAlign:
                autoSyncButton.IsActionEnabled = value;
                break;
            case EditorAction.ManualAlign:
                manualSyncButton.IsActionEnabled = value;
                break;
            case EditorAction.EditBackingTrack:
                editBackingTrackButton.IsActionEnabled = value;
                break;
            case EditorAction.TranscribeChords:
                transcribeChordsButton.IsActionEnabled = value;
                break;
            case EditorAction.TranscribeMelody:
                transcribeMelodyButton.IsActionEnabled = value;
                break;

        }
    }

    private void AddBackingTrackEventTriggers()
    {
        autoSyncButton.gameObject.AddEventTrigger(EventTriggerType.PointerClick, OnAutoAlignClick);
        manualSyncButton.gameObject.AddEventTrigger(EventTriggerType.PointerClick, OnManualSyncButtonClick);
        editBackingTrackButton.gameObject.AddEventTrigger(EventTriggerType.PointerClick, OnEditBackingTrackClick);
        transcribeChordsButton.gameObject.AddEventTrigger(EventTriggerType.PointerClick, OnTranscribeChordsClick);
        transcribeMelodyButton.gameObject.AddEventTrigger(EventTriggerType.PointerClick, OnTranscribeMelodyClick);
    }

    private IEnumerator SetUpSyncSwitchDelayed()
    {
        yield return new WaitForSeconds(SwitchListenerDelay);

        manualSyncSwitch.OnSlideFinished.AddListener(OnManualSyncSlideFinished);
    }
}
