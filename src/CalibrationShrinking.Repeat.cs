/*
 * After a 0.5-second pause, shrinks the growing circle left by the maximum stage by fixedDeltaTime
 * × 8 per frame until its scale is 0.01 or less. Then the stage hides itself and advances the
 * panel.
 */
using UnityEngine;
using DSP;

public class CalibrationShrinking : InputCalibration
{
    private const float ShrinkingPhaseDelay = 0.5f;
    private const float ShrinkEndPoint = 0.01f;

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
        if (currentTime - PhaseStartTime < ShrinkingPhaseDelay)
        {
            return;
        }

        if (GrowingCircle.transform.localScale.x > ShrinkEndPoint)
        {
            // With a fixed timestep of 0.02 the step is 0.16 per frame, so a circle at scale 1.0
            // is gone in about 7 frames. The step uses fixedDeltaTime, so the speed is per frame,
            // not per second.
            float scale = GrowingCircle.transform.localScale.x - Time.fixedDeltaTime * ShrinkSpeed;
            SetObjectLocalScaleXY(GrowingCircle, scale);
        }
        else
        {
            HideGameObject(this.gameObject);
            CalibrationPanel.GoToNoNextStage();
        }
    }

}
