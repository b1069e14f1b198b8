/*
 * Tells the player to play as hard as possible, with wording for bass or for other instruments,
 * resets input levels, and after 3.5 seconds hides itself and advances the calibration panel.
 */
using UnityEngine;

#pragma warning disable 1591
public class CalibrationIntroduction : InputCalibration
{
    private const float MaxInputLevelInitMultiplier = 5.0f;
    private const float IntroductionDisplayTime = 3.5f;

    private string playHardText;

    private void OnEnable()
    {
        playHardText = ProfileManager.CurrentInstrument == Instrument.Bass ? "Pluck the thickest string as hard as you can! Get the circle filled all the way to red."
            : "Strum all strings as hard as you can!\nGet the circle filled all the way to\nred.";

        SetInstructionText(InstructionMessage, playHardText, Color.yellow, 0, 0, 36);
        InitializeInputLevels();

        // Record when we got here
        PhaseStartTime = Time.realtimeSinceStartup;
    }

    private void Update()
    {
        // realtimeSinceStartup is unaffected by Time.timeScale, so the delay holds even when the
        // game is slowed or paused.
        if (Time.realtimeSinceStartup - PhaseStartTime > IntroductionDisplayTime)
        {
            HideGameObject(gameObject);
            CalibrationPanel.GoToNoNextStage();
        }
    }

    private void OnDisable()
    {
        SetInstructionText(InstructionMessage, string.Empty, Color.yellow, 0, 0, 36);
    }
}
