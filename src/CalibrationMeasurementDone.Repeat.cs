/*
 * Confirms a finished calibration. On enable it commits the measured levels through
 * ApplyInputLevels and shows a green checkmark circle with the instrument name. Each frame the
 * circle rises toward y = 0 and grows to scale 2.6, then wobbles. After 3 seconds the stage hides
 * itself and the panel advances.
 */
using UnityEngine;
using UnityEngine.UI;
using DSP;

public class CalibrationMeasurementDone : InputCalibration
{
    private const float MeasurementDoneDisplayTime = 3f;
    private const float CheckmarkFXSteps = 1000f;
    private const float CheckmarkFXMultiplier = 100f;
    private const float CheckmarkMaximumScale = 2.6f;

    public GameObject WaitingCircleCheckmark;

    private float checkmarkGrowStep;
    private float checkmarkMoveStep;

    void OnEnable()
    {
        // This persists the gain and noise floor from the shared static levels before anything is
        // displayed.
        ApplyInputLevels();

        SetInstructionText(InstructionMessage, ProfileManager.CurrentInstrument + " calibrated!", Color.white, 0f, -140f, 55);

        WaitingCircle.GetComponent<Image>().color = RGBColor.Green;
        ShowGameObject(WaitingCircle);
        ShowGameObject(WaitingCircleCheckmark);
        WaitingCircle.transform.localScale = new Vector3(1f, 1f);

        // The scale starts at 1, so reaching 2.6 takes 1.6 / 0.16 = 10 frames.
        checkmarkGrowStep = 0.16f;
        // The step is |y| / 1000 × 100 = |y| / 10. A circle starting at y = −200 rises 20 units
        // per frame and reaches 0 in 10 frames, in step with the growth.
        checkmarkMoveStep = Mathf.Abs((WaitingCircle.transform.localPosition.y / CheckmarkFXSteps) * CheckmarkFXMultiplier);

        DoWobble = Wobble(WaitingCircle, 0.1f, 0.97f, 1.03f);
        Wobbling = false;
        PhaseStartTime = Time.realtimeSinceStartup;
    }

    void Update()
    {
        float currentTime = Time.realtimeSinceStartup;
        // Movement stops once y is no longer negative; the last step can overshoot slightly above
        // 0.
        if (WaitingCircle.transform.localPosition.y < 0f)
        {
            float yPos = WaitingCircle.transform.localPosition.y + checkmarkMoveStep;
            WaitingCircle.transform.SetLocalPositionY(yPos);
        }

        if (WaitingCircle.transform.localScale.x < CheckmarkMaximumScale)
        {
            float scale = WaitingCircle.transform.localScale.x + checkmarkGrowStep;
            SetObjectLocalScaleXY(WaitingCircle, scale);
        }
        else
        {
            if (!Wobbling)
            {
                StartCoroutine(DoWobble);
            }
        }

        // The display ends on wall-clock time, whether or not the grow animation has finished.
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
