// Stand-in for NGUI's UIEventTrigger: runs its lists of EventDelegates when NGUI sends it the matching message (OnClick, OnPress, …).
using System.Collections.Generic;
using UnityEngine;

public class UIEventTrigger : MonoBehaviour
{
    public List<EventDelegate> onHoverOver = new List<EventDelegate>();
    public List<EventDelegate> onHoverOut = new List<EventDelegate>();
    public List<EventDelegate> onPress = new List<EventDelegate>();
    public List<EventDelegate> onRelease = new List<EventDelegate>();
    public List<EventDelegate> onClick = new List<EventDelegate>();

    private void OnHover(bool isOver)
    {
        EventDelegate.Execute(isOver ? onHoverOver : onHoverOut);
    }

    private void OnPress(bool pressed)
    {
        EventDelegate.Execute(pressed ? onPress : onRelease);
    }

    private void OnClick()
    {
        EventDelegate.Execute(onClick);
    }
}
