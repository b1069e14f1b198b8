/*
 * First calibration screen: on enable it shows a prompt naming the current instrument, shows the
 * start button and label, and unpauses evaluation of the exercise song. Pressing start hides the
 * screen and advances the panel.
 */
using Drasaren.WelEvaluator;
using UnityEngine;

#pragma warning disable 1591
public class CalibrationInitial : InputCalibration
{
    public GameObject StartButton;
    public GameObject CalibrationLabel;

    private void OnEnable()
    {
        string instructionMessage = "To get the best out of the amplifier\nlet's check your " + ProfileManager.CurrentInstrument + " volume.";
        SetInstructionText(InstructionMessage, instructionMessage, Color.yellow, 0, 0, 36);

        ShowGameObject(StartButton);
        ShowGameObject(CalibrationLabel);

        var song = LanleTor.Instance.GetExerciseSong();
        var evaluator = song.GetWelEvaluator();
        evaluator.PauseEvaluation = false;
    }

    private void OnDisable()
    {
        HideGameObject(StartButton);
        HideGameObject(CalibrationLabel);
        // Clears the prompt so it does not carry into the next stage.
        SetInstructionText(InstructionMessage, string.Empty, Color.yellow, 0, 0, 36);
    }

    public void OnStartButtonPress()
    {
        HideGameObject(gameObject);
        CalibrationPanel.GoToNoNextStage();
    }
}
