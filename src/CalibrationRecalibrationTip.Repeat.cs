/*
 * Final tip stage: shows a reminder that names the current instrument, together with a stop
 * button. Pressing the button hides this stage and starts the panel's hide tween.
 */
using UnityEngine;
using DSP;

public class CalibrationRecalibrationTip : InputCalibration
{
    public GameObject StopButton;

    private string recalibrationText;

    void OnEnable()
    {
        recalibrationText = "Remember to recalibrate if you\nchange your " + ProfileManager.CurrentInstrument + " setup.";
        SetInstructionText(InstructionMessage, recalibrationText, Color.yellow);
        ShowGameObject(StopButton);
    }

    void OnDisable()
    {
        HideGameObject(StopButton);
    }

    public void OnStopButtonPress()
    {
        HideGameObject(this.gameObject);
        // Goes through HidePanel without forceHide, so the panel slides out and is deactivated
        // when the tween finishes.
        CalibrationPanel.HidePanel();
    }
}
