/*
 * Shows the play-hard instruction for the current instrument and resets input levels. After a
 * fixed display time it hides itself and advances the calibration panel.
 */
using UnityEngine;

public class CalibrationIntroduction : InputCalibration
{
	private const float IntroductionDisplayTime = 3.5f;

	private string playHardText;

	private void OnEnable()
	{
		playHardText = ((ProfileManager.CurrentInstrument == Instrument.BASS) ? "Pluck the thickest string as hard as you can! Get the circle filled all the way to red." : "Strum all strings as hard as you can!\nGet the circle filled all the way to\nred.");
		SetInstructionText(InstructionMessage, playHardText, Color.yellow, 0f, 0f, 36);
		InitializeInputLevels();
		PhaseStartTime = Time.realtimeSinceStartup;
	}

	private void Update()
	{
		// Compares against the literal 3.5, which equals IntroductionDisplayTime. PhaseStartTime
		// is set in OnEnable, so each activation gets the full time.
		if (Time.realtimeSinceStartup - PhaseStartTime > 3.5f)
		{
			InputCalibration.HideGameObject(gameObject);
			CalibrationPanel.GoToNoNextStage();
		}
	}

	private void OnDisable()
	{
		SetInstructionText(InstructionMessage, string.Empty, Color.yellow, 0f, 0f, 36);
	}
}
