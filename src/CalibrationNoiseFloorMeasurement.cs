/*
 * Measures the noise floor. After a 1.5 s pause it counts frames whose input level is below a
 * tenth of MaxInputLevel, and tracks the lowest of those levels in the shared MinInputLevel.
 * Louder frames are skipped without resetting the count. When the count reaches three seconds'
 * worth of fixed steps it plays a chime, hides itself and advances the panel.
 */
using UnityEngine;

public class CalibrationNoiseFloorMeasurement : InputCalibration
{
	const float NoiseFloorMeasurementDelay = 1.5f;
	const float NoiseFloorMeasurementDuration = 3.0f;
	const float InputMinLevelFractionThreshold = 0.1f;
	int noiseFloorMeasurementSteps;
	int noiseFloorStep;

	void Awake()
	{
		BlingSoundClip = AudioEngine.Instance.LoadSoundClip(SoundClips.ClipId.TunerBlink);
	}

	void OnDestroy()
	{
		BlingSoundClip.Dispose();
	}

	void OnDisable()
	{
		HideGameObject(WaitingCircle);
	}

	void OnEnable()
	{
		SetInstructionText(InstructionMessage, "Now, stop playing and mute\nthe strings", Color.yellow, 0f, 0f, 36);

		WaitingCircle.GetComponent<UnityEngine.UI.Image>().color = Color.white;
		WaitingCircle.GetComponent<UnityEngine.UI.Image>().fillAmount = 0f;
		WaitingCircle.transform.SetLocalPositionY(-100);
		SetObjectLocalScaleXY(WaitingCircle, 1f);

		// Based on the fixed timestep even though counting happens in Update: a 0.02 s step gives
		// 150 quiet frames, however long those take.
		noiseFloorMeasurementSteps = (int)((1f / Time.fixedDeltaTime) * NoiseFloorMeasurementDuration);

		noiseFloorStep = 0;
		PhaseStartTime = Time.realtimeSinceStartup;
	}

	void Update()
	{
		float currentTime = Time.realtimeSinceStartup;
		if (currentTime - PhaseStartTime < NoiseFloorMeasurementDelay) return;

		// Get the current input level
		float inputLevel = AudioEngine.Instance.InputLevel();

		// The circle appears only after the delay has passed.
		ShowGameObject(WaitingCircle);

		// We only wish to analyze input levels under a certain threshold in this phase
		if (inputLevel < InputMinLevelFractionThreshold * MaxInputLevel)
		{
			// Track the lowest input level value we encounter
			MinInputLevel = inputLevel < MinInputLevel ? inputLevel : MinInputLevel;

			noiseFloorStep++;
		}
		else
		{
			return;
		}

		// The ring fills with the share of quiet frames counted so far.
		WaitingCircle.GetComponent<UnityEngine.UI.Image>().fillAmount = ((float)noiseFloorStep / (float)noiseFloorMeasurementSteps);

		if (noiseFloorStep >= noiseFloorMeasurementSteps)
		{
			BlingSoundClip.Play(1f, false, false);
			HideGameObject(this.gameObject);
			CalibrationPanel.GoToNoNextStage();
		}
	}
}
