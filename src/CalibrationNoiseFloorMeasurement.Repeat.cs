/*
 * Measures the noise floor. After a 1.5-second pause to read the instruction, each frame whose
 * level is below 10% of the earlier MaxInputLevel lowers MinInputLevel to the smallest value seen
 * and advances a counter, shown as the circle's fill. Louder frames are skipped without resetting
 * the counter. When the counter reaches its target, the bling plays, the stage hides itself and
 * the panel advances.
 */
using UnityEngine;
using UnityEngine.UI;
using DSP;

public class CalibrationNoiseFloorMeasurement : InputCalibration
{
    private const float NoiseFloorMeasurementDelay = 1.5f;
    private const float NoiseFloorMeasurementDuration = 3f;
    private const float InputMinLevelFractionThreshold = 0.1f;

    private int noiseFloorMeasurementSteps;
    private int noiseFloorStep = 0;

    void Awake()
    {
        BlingSoundClip = AudioEngine.Instance.LoadSoundClip(SoundClips.ClipId.TunerBlink);
    }

    void OnDestroy()
    {
        // Releases the clip loaded in Awake.
        BlingSoundClip.Dispose();
    }

    void OnDisable()
    {
        HideGameObject(WaitingCircle);
    }

    void OnEnable()
    {
        SetInstructionText(InstructionMessage, "Now, stop playing and mute\nthe strings", Color.yellow);

        WaitingCircle.GetComponent<Image>().color = Color.white;
        WaitingCircle.GetComponent<Image>().fillAmount = 0f;
        WaitingCircle.transform.SetLocalPositionY(-100f);
        SetObjectLocalScaleXY(WaitingCircle, 1f);

        // Converts 3 seconds into a step count using the fixed timestep. For example, 0.02 gives
        // 150 steps. Steps are counted in Update frames, so the real duration depends on the frame
        // rate and on how many frames are quiet.
        noiseFloorMeasurementSteps = (int)((1f/Time.fixedDeltaTime) * NoiseFloorMeasurementDuration);
        noiseFloorStep = 0;

        PhaseStartTime = Time.realtimeSinceStartup;
    }

    void Update()
    {
        float currentTime = Time.realtimeSinceStartup;
        if (currentTime - PhaseStartTime < NoiseFloorMeasurementDelay)
        {
            return;
        }

        float level = AudioEngine.Instance.InputLevel();
        ShowGameObject(WaitingCircle);
        // The threshold comes from the maximum stage's result. With a MaxInputLevel of 0 the
        // threshold is 0.
        if (level < InputMinLevelFractionThreshold * MaxInputLevel)
        {
            MinInputLevel = (level < MinInputLevel) ? level : MinInputLevel;
            noiseFloorStep++;
        }
        else
        {
            return;
        }

        // The fill runs from 0 to 1 as quiet frames accumulate.
        WaitingCircle.GetComponent<Image>().fillAmount = (float)noiseFloorStep/(float)noiseFloorMeasurementSteps;

        if (noiseFloorStep >= noiseFloorMeasurementSteps)
        {
            BlingSoundClip.Play();

            HideGameObject(this.gameObject);
            CalibrationPanel.GoToNoNextStage();
        }
    }
}
