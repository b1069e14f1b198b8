/*
 * Watches a list of UI inputs every frame and runs each one's gainedFocus or lostFocus delegate
 * when its selection state changes. It also runs a trigger's click delegates on demand for form
 * submission.
 */
using UnityEngine;
using System.Collections.Generic;

public class Form : MonoBehaviour
{
    [System.Serializable]
    public class InputEvent{
        public UIInput input;
        public bool hasFocus = false;
        public EventDelegate lostFocus;
        public EventDelegate gainedFocus;
    }

    public UIEventTrigger submitEvent;
    public List<InputEvent> inputs = new List<InputEvent>();

    public void Update()
    {
        foreach(InputEvent ev in inputs){
            if(ev.input.isSelected){
                // hasFocus stores the previous frame's state, so each delegate fires once per
                // transition rather than every frame.
                if(!ev.hasFocus){
                    ev.gainedFocus.Execute();
                    ev.hasFocus = true;
                }
            } else{
                if(ev.hasFocus){
                    ev.lostFocus.Execute();
                    ev.hasFocus = false;
                }
            }
        }
    }

    public void SubmitEvent(){
        // Runs the trigger's onClick delegates directly, without an actual click occurring.
        foreach(EventDelegate del in submitEvent.onClick){
            del.Execute();
        }
    }
}
