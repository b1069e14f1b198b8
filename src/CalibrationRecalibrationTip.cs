/*
 * Last stage: shows a recalibration reminder naming the current instrument, and the stop button
 * hides this stage and slides the panel out.
 */
using UnityEngine;

public class CalibrationRecalibrationTip : InputCalibration
{
	public GameObject StopButton;

	string recalibrationText;

	void OnEnable()
	{
		recalibrationText = "Remember to recalibrate if you\nchange your " + ProfileManager.CurrentInstrument + " setup.";

		SetInstructionText(InstructionMessage, recalibrationText, Color.yellow, 0f, 0f, 36);
		ShowGameObject(StopButton);
	}

	void OnDisable()
	{
		HideGameObject(StopButton);
	}

	public void OnStopButtonPress()
	{
		HideGameObject(this.gameObject);
		CalibrationPanel.HidePanel();
	}
}
