/*
 * Runs calibration as an ordered set of stage objects, keyed by an enum and shown one at a time.
 * Each stage hides itself and calls GoToNoNextStage, which advances the enum and shows the next
 * stage until the stages run out. ShowPanel plays the slide-in tween and restarts from the initial
 * stage. HidePanel plays the slide-out tween, and OnHidePanelTweenFinished resets both tweens and
 * deactivates the panel.
 */
using UnityEngine;
using System.Collections.Generic;


public class InputCalibrationPanel : MonoBehaviour
{
	public GameObject InitialStage;
	public GameObject IntroductionStage;
	public GameObject CountdownStage;
	public GameObject MaximumMeasurementStage;
	public GameObject ShrinkingStage;
    public GameObject NoiseFloorMeasurementStage;
    public GameObject MeasurementDoneStage;
    public GameObject RecalibrationTipStage;
    public TweenPosition ShowPanelTween;
    public TweenPosition HidePanelTween;

    /// <summary>
    /// Values count up from 0, and the loops cast ints to this enum, so the enum order is the stage
    /// order and must cover the dictionary keys.
    /// </summary>
    enum CalibrationStage
	{
		Initial = 0,
		Introduction,
		Countdown,
		Calibration,
		ShrinkPhase,
        NoiseFloor,
        Done,
        RecalibrationTip
	}

	CalibrationStage sequenceStage;

	Dictionary<CalibrationStage, GameObject> calibrationSequence;
  
	void Awake()
	{
		calibrationSequence = new Dictionary<CalibrationStage, GameObject>
		{
			{ CalibrationStage.Initial, InitialStage },
			{ CalibrationStage.Introduction, IntroductionStage },
			{ CalibrationStage.Countdown, CountdownStage },
			{ CalibrationStage.Calibration, MaximumMeasurementStage },
			{ CalibrationStage.ShrinkPhase, ShrinkingStage },
            { CalibrationStage.NoiseFloor, NoiseFloorMeasurementStage },
            { CalibrationStage.Done, MeasurementDoneStage },
            { CalibrationStage.RecalibrationTip, RecalibrationTipStage }
		};
	}

	public void ShowPanel()
	{
		InputCalibration.ShowGameObject(this.gameObject);

		ShowPanelTween.PlayForward();

		ResetSequence();
		InputCalibration.ShowGameObject(calibrationSequence[CalibrationStage.Initial]);
	}

	public void HidePanel(bool immediate = false)
	{
		if (immediate)
		{
			// An immediate hide skips the tween and leaves both tweens as they are.
			InputCalibration.HideGameObject(this.gameObject);
			return;
		}

		// The slide-out plays only while the panel is active.
		if(this.gameObject.activeSelf)
		{
            HidePanelTween.PlayForward();
		}
	}

    public void OnStopButtonPress()
    {
        HidePanel();
    }

    public void ResetTweens()
    {
        ShowPanelTween.ResetToBeginning();
        HidePanelTween.ResetToBeginning();
    }

    public void OnHidePanelTweenFinished()
    {
        ResetTweens();
        InputCalibration.HideGameObject(this.gameObject);
    }

	public void ResetSequence()
	{
		for (int i = 0; i < calibrationSequence.Count; ++i)
		{
			InputCalibration.HideGameObject(calibrationSequence[(CalibrationStage)i]);
		}

		sequenceStage = CalibrationStage.Initial;
	}

	public void GoToNoNextStage()
	{
		sequenceStage++;
		// Past the last stage the counter runs off the end and nothing is shown until
		// ResetSequence.
		if((int)sequenceStage < calibrationSequence.Count)
		{
			InputCalibration.ShowGameObject(calibrationSequence[sequenceStage]);
		}
	}
}
