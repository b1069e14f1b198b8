/*
 * A positioned popup offering backing-track actions (auto align, manual sync, editing, chord
 * transcription), each sent through TriggerEditorAction before the popup closes. Awake registers
 * the static Instance, labels the transcribe button, wires the click triggers and attaches the
 * manual-sync switch's slide-finished listener only after a short delay. OnActionActiveToggled
 * enables or disables each button as its editor action becomes available, and ShowNoteAndClose
 * swaps the content for a fading note that closes the popup itself.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BackingTrackPopup : PositionedPopup
{
    /// <summary>
    /// Seconds after Awake before the manual-sync switch's slide-finished listener is attached.
    /// </summary>
    private const float SwitchListenerDelay = 0.3f;
    private const float TextFadeTime = 0.3f;
    /// <summary>
    /// Unscaled seconds a note stays shown before the popup closes.
    /// </summary>
    private const float PopupAutoCloseTime = 1.2f;

    [SerializeField] private Transform noteContent;
    [SerializeField] private Text noteText;
    [SerializeField] private Switch manualSyncSwitch;
    [SerializeField] private ActionButton autoSyncButton;
    [SerializeField] private ActionButton manualSyncButton;
    [SerializeField] private ActionButton editBackingTrackButton;
    [SerializeField] private ActionButton transcribeButton;

    public static BackingTrackPopup Instance { get; private set; }

    /// <summary>
    /// Passing false writes the value through SetValueSilent instead of the Value setter.
    /// </summary>
    public void SetManualSyncActive(bool isActiveAndEnabled, bool shouldRaiseListeners = true)
    {
        if (shouldRaiseListeners)
        {
            manualSyncSwitch.Value = isActiveAndEnabled;
        }
        else
        {
            manualSyncSwitch.SetValueSilent(isActiveAndEnabled, false);
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // The last popup to wake becomes Instance.
        Instance = this;
        transcribeButton.SetText($"Detect {GuiConstants.ChordTranscriptionString}");        
        // Slides that finish before SwitchListenerDelay passes do not trigger manual align.
        StartCoroutine(SetUpSyncSwitchDelayed());

        AddEventTriggers();
    }

    private void OnManualSyncButtonClick()
    {
        // Always just treat it as an switch toggle. Final decision to whether we should fire "Learning Edit Back Track" or 
        // "User Edit Backing Track" learning event is in BackingTrackCaptureController.
        manualSyncSwitch.Value = !manualSyncSwitch.Value;
    }

    /// <summary>
    /// The switch value is ignored; any finished slide triggers ManualAlign and closes the popup.
    /// </summary>
    private void OnManualSyncSlideFinished(bool value)
    {
        TriggerEditorAction(EditorAction.ManualAlign);
        Close();
    }

    private void OnAutoAlignClick()
    {
        GenericWaitingScreen.StartWaiting(gameObject, "Syncing audio, adjusting tempos...", false);
        // Waits the waiting screen's fade-in duration in unscaled time, so the action starts once
        // the screen is shown whatever the time scale.
        Helpers.InvokeDelayedActionWithUnscaledDeltaTime(this, MenuPage<GenericWaitingScreen>.Instance.FadeInDuration, StartAutoAlignAfterInfoPopup);
    }

    private void StartAutoAlignAfterInfoPopup()
    {
        TriggerEditorAction(EditorAction.AutoAlign);
        // Stopped only after the action call returns.
        GenericWaitingScreen.StopWaiting(gameObject);
        Close();
    }

    private void OnEditBackingTrackClick()
    {
        TriggerEditorAction(EditorAction.EditBackingTrack);
        Close();
    }

    private void OnTranscribeClick()
    {
        TriggerEditorAction(EditorAction.Transcribe);
        Close();
    }

    public void ShowNoteAndClose(string text)
    {
        // The action content is hidden so only the note shows.
        content.gameObject.SetActive(false);
        noteContent.gameObject.SetActive(true);

        noteText.DOFade(1f, TextFadeTime);
        noteText.text = text;        

        // Closes the popup after PopupAutoCloseTime of unscaled time.
        Helpers.InvokeDelayedActionWithUnscaledDeltaTime(this, PopupAutoCloseTime, Close);
    }

    private IEnumerator SetUpSyncSwitchDelayed()
    {
        yield return new WaitForSeconds(SwitchListenerDelay);
        manualSyncSwitch.OnSlideFinished.AddListener(OnManualSyncSlideFinished);
    }

    protected override void OnActionActiveToggled(EditorAction actionType, bool toggle)
    {
        // Actions not listed leave every button unchanged.
        switch (actionType)
        {
            case EditorAction.AutoAlign:
                autoSyncButton.IsActionEnabled = toggle;
                break;
            case EditorAction.ManualAlign:
                manualSyncButton.IsActionEnabled = toggle;
                break;
            case EditorAction.EditBackingTrack:
                editBackingTrackButton.IsActionEnabled = toggle;
                break;
            case EditorAction.Transcribe:
                transcribeButton.IsActionEnabled = toggle;
                break;
        }
    }

    private void AddEventTriggers()
    {
        EventTriggerHelper.AddEventTrigger(autoSyncButton.gameObject, EventTriggerType.PointerClick,
                OnAutoAlignClick);

        EventTriggerHelper.AddEventTrigger(manualSyncButton.gameObject, EventTriggerType.PointerClick,
            OnManualSyncButtonClick);

        EventTriggerHelper.AddEventTrigger(editBackingTrackButton.gameObject, EventTriggerType.PointerClick,
            OnEditBackingTrackClick);

        EventTriggerHelper.AddEventTrigger(transcribeButton.gameObject, EventTriggerType.PointerClick,
            OnTranscribeClick);
    }
}
