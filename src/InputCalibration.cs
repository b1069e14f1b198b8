/*
 * Base class for the calibration stages. It holds the scene references each stage uses and, in
 * static fields, the input levels measured across stages. ApplyInputLevels turns these into a gain
 * of 1 / MaxInputLevel and a noise floor, and passes both to the audio effects and the settings.
 * It also provides show and hide helpers and a wobble coroutine.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;

public abstract class InputCalibration : MonoBehaviour
{
	const float MaxInputLevelInitMultiplier = 5f;

	/// <summary>
	/// Static so that every stage reads and updates the same measurements as the panel moves
	/// through them.
	/// </summary>
	public static float MaxInputLevel;
	public static float MinInputLevel;

	public GameObject GrowingCircle;
	public GameObject WaitingCircle;
	public Text InstructionMessage;
	public InputCalibrationPanel CalibrationPanel;
	public NativeAudioClip BlingSoundClip;
	public float PhaseStartTime;
	public float ShrinkSpeed;
	public IEnumerator DoWobble;
	public bool Wobbling;

	enum WobbleDirection
	{
		Grow,
		Shrink
	}

	WobbleDirection wobbleDirection = WobbleDirection.Shrink;

	public void InitializeInputLevels()
	{
		// Try to fit over the typical max input level value
		MaxInputLevel = AudioEngine.Instance.InputLevel() * MaxInputLevelInitMultiplier;
		// Starts high so that the noise-floor stage's lower-than check takes the first quiet
		// reading.
		MinInputLevel = 1.0f;
	}

	public void ApplyInputLevels()
	{
		// A zero maximum becomes 1 so the gain below never divides by zero; a maximum of 0.25
		// gives a gain of 4.
		MaxInputLevel = MaxInputLevel == 0f ? 1f : MaxInputLevel;
		float inputGain = 1f / MaxInputLevel;

        PrivarenSettings.LastCalibratedDevice = AudioEngine.Instance.SelectedInputDevice();
        PrivarenSettings.UserInputGain = inputGain;
        PrivarenSettings.UserInputNoiseFloor = MinInputLevel;

        Analytics.TrackEvent("calibration input maximum", null, true, false);
        Analytics.TrackEvent("calibration input minimum", null, true, false);

        AudioEffectsManager.SetInputGain(inputGain);
        AudioEffectsManager.SetNoiseFloor(MinInputLevel);
	}

	public void SetInstructionText(Text instructionMessage, string message, Color32 color, float xPosition = 0, float yPosition = 0, int fontSize = 36)
	{
		instructionMessage.text = message;
		instructionMessage.fontSize = fontSize;
		instructionMessage.color = color;

		instructionMessage.transform.SetLocalPositionY(yPosition);
		instructionMessage.transform.SetLocalPositionX(xPosition);
	}

	public static void ShowGameObject(GameObject myObject)
	{
		myObject.SetActive(true);
	}

	public static void HideGameObject(GameObject myObject)
	{
		// Skips SetActive when the object is already inactive, so hiding twice does nothing.
		if (myObject.activeSelf)
		{
			myObject.SetActive(false);
		}
	}

  public IEnumerator Wobble(GameObject gameObject, float stepDelta = 0.1f, float minScale = 0.97f, float maxScale = 1.03f)
  {
		float xScale = gameObject.transform.localScale.x;
		// The bounds are relative to the starting scale, so a circle at 2.6 wobbles between about
		// 2.52 and 2.68.
		float maxXScale = xScale * maxScale;
		float minXScale = xScale * minScale;

		Wobbling = true;

		// Runs until the object is deactivated or Wobbling is cleared. The direction field
		// persists, so a restarted wobble keeps heading the way the last one went.
		while ( gameObject.activeSelf && Wobbling)
		{
			if (wobbleDirection == WobbleDirection.Grow)
			{
				xScale += Time.fixedDeltaTime * stepDelta;
			}
			else if (wobbleDirection == WobbleDirection.Shrink)
			{
				xScale -= Time.fixedDeltaTime * stepDelta;
			}

			if (xScale >= maxXScale)
			{
				wobbleDirection = WobbleDirection.Shrink;
			}
			else if (xScale <= minXScale)
			{
				wobbleDirection = WobbleDirection.Grow;
			}

			SetObjectLocalScaleXY(gameObject, xScale);

			yield return null;
		}
	}

	public void SetObjectLocalScaleXY(GameObject Object, float scaleXY)
	{
		if (Object == null)
		{
			return;
		}

		Vector3 newScale = new Vector3(scaleXY, scaleXY);
		Object.transform.localScale = newScale;
	}
}
