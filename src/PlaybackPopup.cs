/*
 * Holds the synth and click playback switches and turns their value changes into on/off editor
 * actions, which go to the callback set on the base class. In the setters, userInitiated true
 * assigns the switch Value, while false calls SetValueSilent with false.
 */
using UnityEngine;

public class PlaybackPopup : PositionedPopup
{
    [SerializeField] private Switch synthSwitch;
    [SerializeField] private Switch clickSwitch;

    public static PlaybackPopup Instance { get; private set; }

    public void SetSynthPlaybackActive(bool active, bool userInitiated = true)
    {
        if (userInitiated)
        {
            synthSwitch.Value = active;
        }
        else
        {
            synthSwitch.SetValueSilent(active, false);
        }
    }

    public void SetClickPlaybackActive(bool active, bool userInitiated = true)
    {
        if (userInitiated)
        {
            clickSwitch.Value = active;
        }
        else
        {
            clickSwitch.SetValueSilent(active, false);
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // This offset feeds the base SetPopupPointerDirection; for LEFT with a zero y offset the
        // pointer lands at (-5 + 80, 0) = (75, 0).
        pointerXOffset = 80;
        // Each Awake overwrites Instance, and the class never resets it.
        Instance = this;
    }

    public void OnSynthPlaybackValueChanged(bool value)
    {
        if (value)
        {
            TriggerEditorAction(EditorAction.SynthPlaybackOn);
        }
        else
        {
            TriggerEditorAction(EditorAction.SynthPlaybackOff);
        }
    }

    public void OnClickPlaybackValueChanged(bool value)
    {
        if (value)
        {
            TriggerEditorAction(EditorAction.ClickPlaybackOn);
        }
        else
        {
            TriggerEditorAction(EditorAction.ClickPlaybackOff);
        }
    }
}
