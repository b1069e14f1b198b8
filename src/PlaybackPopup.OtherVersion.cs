/*
 * A singleton positioned popup with synth and click playback switches, whose changes are forwarded
 * as on/off editor actions through the base class's action callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlaybackPopup : PositionedPopup
{
  public static PlaybackPopup Instance { get; private set; }

  [SerializeField] Switch synthSwitch;
  [SerializeField] Switch clickSwitch;
  [SerializeField] Transform noteContent;
  [SerializeField] Text noteText;

  public void SetSynthPlaybackActive(bool flag, bool trigger = true)
  {
    // The trigger flag chooses between assigning Value and calling SetValueSilent, so callers can
    // mirror editor state on the switch without going through the normal setter.
    if(trigger)
    {
      synthSwitch.Value = flag;
    }
    else
    {
      synthSwitch.SetValueSilent(flag, false);
    }
  }

  public void SetClickPlaybackActive(bool flag, bool trigger = true)
  {
    if (trigger)
    {
      clickSwitch.Value = flag;
    }
    else
    {
      clickSwitch.SetValueSilent(flag, false);
    }
  }
  
  protected override void Awake()
  {
    base.Awake();
    // This is set after base.Awake, so the pointer arrow is shifted 80 units along x whenever its
    // direction is set.
    this.pointerXOffset = 80;
    Instance = this;
  }

  public void OnSynthPlaybackValueChanged(bool on)
  {
    if(on)
    {
      TriggerEditorAction(EditorAction.SynthPlaybackOn);
    }
    else
    {
      TriggerEditorAction(EditorAction.SynthPlaybackOff);
    }
  }

  public void OnClickPlaybackValueChanged(bool on)
  {
    if (on)
    {
      TriggerEditorAction(EditorAction.ClickPlaybackOn);
    }
    else
    {
      TriggerEditorAction(EditorAction.ClickPlaybackOff);
    }
  }
}
