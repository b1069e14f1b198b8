/*
 * Final calibration screen. On enable it saves the measured input levels, turns the waiting circle
 * green and shows the checkmark. Each frame it then moves the circle up toward y 0 and grows it to
 * 2.6 before starting a wobble. After three seconds of real time it hides itself and moves the
 * panel on.
 */
using UnityEngine;
using System;

public class CalibrationMeasurementDone : InputCalibration
{
	const float MeasurementDoneDisplayTime = 3.0f;
	const float CheckmarkFXSteps = 1000f;
	const float CheckmarkFXMultiplier = 100f;
	const float CheckmarkMaximumScale = 2.6f;

	public GameObject WaitingCircleCheckmark;

	float checkmarkGrowStep;
	float checkmarkMoveStep;

	void OnEnable()
	{
		ApplyInputLevels();

		SetInstructionText(InstructionMessage, ProfileManager.CurrentInstrument + " calibrated!", Color.white, 0f, -140f, 55);
		WaitingCircle.GetComponent<UnityEngine.UI.Image>().color = Colors.Green;

		ShowGameObject(WaitingCircle);
		ShowGameObject(WaitingCircleCheckmark);

		WaitingCircle.transform.localScale = new Vector3(1f, 1f);
		// At 0.16 per frame the scale goes from 1 to 2.6 in ten frames.
		checkmarkGrowStep = 0.16f;
        // The step is a tenth of the circle's starting distance from y 0, so it arrives in about
        // ten frames; the last step can overshoot past 0.
        checkmarkMoveStep = Math.Abs(WaitingCircle.transform.localPosition.y / CheckmarkFXSteps * CheckmarkFXMultiplier);

		DoWobble = Wobble(WaitingCircle);
		// Cleared so Update starts the coroutine once; Wobble sets it true as soon as it starts
		// running.
		Wobbling = false;
		PhaseStartTime = Time.realtimeSinceStartup;
	}

	void Update()
	{
		float currentTime = Time.realtimeSinceStartup;

        if (WaitingCircle.transform.localPosition.y < 0f)
        {
            float YLocalPosition = WaitingCircle.transform.localPosition.y + checkmarkMoveStep;
            WaitingCircle.transform.SetLocalPositionY(YLocalPosition);
        }

        if (WaitingCircle.transform.localScale.x < CheckmarkMaximumScale)
		{
			float xScale = WaitingCircle.transform.localScale.x + checkmarkGrowStep;
			SetObjectLocalScaleXY(WaitingCircle, xScale);
		}
		else if (!Wobbling)
		{
			StartCoroutine(DoWobble);
		}

		if (currentTime - PhaseStartTime > MeasurementDoneDisplayTime)
		{
			HideGameObject(this.gameObject);
			CalibrationPanel.GoToNoNextStage();
		}
	}

	void OnDisable()
	{
		HideGameObject(WaitingCircleCheckmark);
		HideGameObject(WaitingCircle);
	}
}
