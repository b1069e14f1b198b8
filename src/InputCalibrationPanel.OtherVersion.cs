/*
 * Runs the calibration stage sequence. Each stage enum value maps to its GameObject. ShowPanel
 * plays the slide-in tween, hides every stage and shows the Initial one. Each stage calls
 * GoToNoNextStage when it finishes, which shows the next stage in enum order. Hiding normally goes
 * through the hide tween, and OnHidePanelTweenFinished resets both tweens and deactivates the
 * panel.
 */
using System.Collections.Generic;
using UnityEngine;
using DSP;

public class InputCalibrationPanel : MonoBehaviour
{
    private const float VisiblePosX = -50f;
    private const float HiddenPosX = 700f;
    private const float SlideSpeed = 5000f;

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
    /// Declaration order is the run order. The values 0–7 are also used as indices when iterating
    /// and advancing.
    /// </summary>
    private enum CalibrationStage
    {
        Initial,
        Introduction,
        Countdown,
        Calibration,
        ShrinkPhase,
        NoiseFloor,
        Done,
        RecalibrationTip
    }
    /// <summary>
    /// The current position in the sequence. It is reset to Initial by ResetSequence and
    /// incremented by GoToNoNextStage.
    /// </summary>
    private CalibrationStage sequenceStage;

    private Dictionary<CalibrationStage, GameObject> calibrationSequence;

    void Awake()
    {
        // Every enum value needs an entry, because ResetSequence looks up each value from 0 to
        // Count − 1.
        calibrationSequence = new Dictionary<CalibrationStage, GameObject>()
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

    /// <summary>
    /// forceHide deactivates the panel at once with no tween. Otherwise the tween plays only when
    /// the panel is active.
    /// </summary>
    public void HidePanel(bool forceHide = false)
    {
        if (forceHide)
        {
            InputCalibration.HideGameObject(this.gameObject);
            return;
        }

        if (this.gameObject.activeSelf)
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

    /// <summary>
    /// Rewinding both tweens lets the next ShowPanel play from the start.
    /// </summary>
    public void OnHidePanelTweenFinished()
    {
        ResetTweens();
        InputCalibration.HideGameObject(this.gameObject);
    }

    public void ResetSequence()
    {
        for (int i = 0; i < calibrationSequence.Count; i++)
        {
            InputCalibration.HideGameObject(calibrationSequence[(CalibrationStage)i]);
        }

        sequenceStage = CalibrationStage.Initial;
    }

    public void GoToNoNextStage()
    {
        // After RecalibrationTip, the stage becomes 8, which equals Count, so nothing more is
        // shown. Each stage hides itself before calling this method.
        sequenceStage = sequenceStage + 1;
        if (sequenceStage < (CalibrationStage)calibrationSequence.Count)
        {
            InputCalibration.ShowGameObject(calibrationSequence[sequenceStage]);
        }
    }

}
