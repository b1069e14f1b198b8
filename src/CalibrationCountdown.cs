/*
 * Runs a three-second countdown before calibration. Each new whole second shows the next number in
 * yellow, in a slightly larger font, plays a tick and wobbles the text. At zero it hides itself
 * and moves the calibration panel on. Timing uses real time since startup and restarts on every
 * enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class CalibrationCountdown : InputCalibration
{
	private const int CountdownStartPoint = 3;

	private int prevCount;

	private NativeAudioClip tickSoundClip;

	private void OnEnable()
	{
		PhaseStartTime = Time.realtimeSinceStartup;
		Wobbling = false;
	}

	private void Awake()
	{
		tickSoundClip = AudioEngine.Instance.LoadSoundClip(SoundClips.ClipId.ButtonClick);
	}

	private void OnDestroy()
	{
		((NativeWrapper)tickSoundClip).Dispose();
	}

	private void Update()
	{
		// Elapsed seconds are truncated: from 0 to 0.99 s the count is 3, from 1 s it is 2, and at
		// 3 s it reaches 0, which ends the stage.
		int count = CountdownStartPoint - (int)(Time.realtimeSinceStartup - PhaseStartTime);
		if (count > 0)
		{
			if (count != prevCount)
			{
				// Font size is 100 at 3, 110 at 2 and 120 at 1.
				int size = 100 + (CountdownStartPoint - count) * 10;
				SetInstructionText(InstructionMessage, count.ToString(), Color.yellow, 0f, 0f, size);
				tickSoundClip.Play(1f, false, false);
				prevCount = count;
				DoWobble = Wobble(InstructionMessage.gameObject, 0.5f, 0.9f, 1.1f);
			}
			if (!Wobbling)
			{
				StartCoroutine(DoWobble);
			}
		}
		else
		{
			InputCalibration.HideGameObject(gameObject);
			CalibrationPanel.GoToNoNextStage();
		}
	}
}
