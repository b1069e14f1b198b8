/*
 * After half a second of real time, takes 8 × fixedDeltaTime off the growing circle's scale each
 * frame. Once the scale reaches 0.01 or less, it hides itself and advances the panel.
 */
using UnityEngine;

public class CalibrationShrinking : InputCalibration
{
	const float ShrinkingPhaseDelay = 0.5f;
	const float ShrinkEndPoint = 0.01f;

	public GameObject CenterCircle;
	public GameObject GrayCircle;

	void OnEnable()
	{
		ShowGameObject(GrowingCircle);
		ShowGameObject(CenterCircle);

		ShrinkSpeed = 8f;
		PhaseStartTime = Time.realtimeSinceStartup;
	}

	void OnDisable()
	{
		HideGameObject(GrowingCircle);
		HideGameObject(CenterCircle);
		HideGameObject(GrayCircle);
	}

	void Update()
	{
		float currentTime = Time.realtimeSinceStartup;
		if (currentTime - PhaseStartTime < ShrinkingPhaseDelay) return;

		if (GrowingCircle.transform.localScale.x > ShrinkEndPoint)
		{
			float xScale = GrowingCircle.transform.localScale.x - (Time.fixedDeltaTime * ShrinkSpeed);
			SetObjectLocalScaleXY(GrowingCircle, xScale);
		}
		else
		{
			HideGameObject(this.gameObject);
			CalibrationPanel.GoToNoNextStage();
		}
	}
}
