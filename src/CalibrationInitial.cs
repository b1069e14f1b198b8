/*
 * Opening calibration screen. On enable it shows an instrument-specific prompt with its start
 * button and label. The button hides this stage and advances the panel. On disable it removes both
 * elements and clears the prompt.
 */
using UnityEngine;

public class CalibrationInitial : InputCalibration
{
	public GameObject StartButton;

	public GameObject CalibrationLabel;

	private void OnEnable()
	{
		string text = "To get the best out of the amplifier\nlet's check your Electric " + ProfileManager.CurrentInstrument + " volume.";
		SetInstructionText(InstructionMessage, text, Color.yellow, 0f, 0f, 36);
		InputCalibration.ShowGameObject(StartButton);
		InputCalibration.ShowGameObject(CalibrationLabel);
	}

	private void OnDisable()
	{
		InputCalibration.HideGameObject(StartButton);
		InputCalibration.HideGameObject(CalibrationLabel);
		// The shared instruction text is blanked so the next stage does not inherit this prompt.
		SetInstructionText(InstructionMessage, string.Empty, Color.yellow, 0f, 0f, 36);
	}

	public void OnStartButtonPress()
	{
		InputCalibration.HideGameObject(gameObject);
		CalibrationPanel.GoToNoNextStage();
	}
}
