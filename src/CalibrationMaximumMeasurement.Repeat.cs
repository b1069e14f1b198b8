/*
 * Measures the player's loudest input. Every frame reads the input level: a level above 35% of the
 * running maximum raises that maximum and grows a circle by a fixed step, while quieter frames
 * shrink it slowly. Progress passes through bands that set the prompt text, the circle's colour
 * fade and how far the text jitters. Reaching the top band plays a sound and advances the panel. A
 * large prompt jitters for up to three seconds at the start.
 */
using UnityEngine;
using UnityEngine.UI;

public class CalibrationMaximumMeasurement : InputCalibration
{
	private const float HugeGoDisplayTime = 3f;

	private const float InputMaximumMeasurementStep = 0.007f;

	private const float InputMaxLevelFractionThreshold = 0.35f;

	public GameObject HugeGo;

	public GameObject CenterCircle;

	public GameObject GrayCircle;

	public GameObject HardLabel;

	private Vector2 textOrigo = new Vector3(0f, -100f);

	private Vector2 hugeGoOrigo;

	private string message = string.Empty;

	private Vector2 scaleRange;

	private Color currentColor = Colors.Green;

	private Color targetColor;

	private float colorFade;

	private float inputMaximumMeasurementProgress;

	/// <summary>
	/// Band edges. 0.15 is the floor and the starting scale. 0.3, 0.5 and 0.8 switch the message
	/// and colours, and reaching 1 ends the stage.
	/// </summary>
	private float[] measurementProgressRanges = new float[5] { 0.15f, 0.3f, 0.5f, 0.8f, 1f };

	private float lastWiggleTime;

	private float wigglePositionDelta;

	private void Awake()
	{
		BlingSoundClip = AudioEngine.Instance.CreateClip(AudioEngineExtensions.SFX.TunerBlink);
	}

	private void OnEnable()
	{
		message = string.Empty;
		SetInstructionText(InstructionMessage, message, Color.white, 0f, 0f, 36);
		InputCalibration.ShowGameObject(HugeGo);
		InputCalibration.ShowGameObject(CenterCircle);
		InputCalibration.ShowGameObject(GrayCircle);
		InputCalibration.ShowGameObject(GrowingCircle);
		InputCalibration.ShowGameObject(HardLabel);
		hugeGoOrigo = HugeGo.transform.localPosition;
		textOrigo = new Vector3(0f, -100f);
		scaleRange = new Vector2(0f, 0f);
		inputMaximumMeasurementProgress = measurementProgressRanges[0];
		SetObjectLocalScaleXY(GrowingCircle, inputMaximumMeasurementProgress);
		// Decay per quiet frame is 0.007 * 0.1 = 0.0007, a tenth of the growth step. Ten loud
		// frames (0.07) therefore take 100 quiet frames to undo.
		ShrinkSpeed = 0.1f;
		wigglePositionDelta = 5f;
		DoWobble = Wobble(GrowingCircle, 0.03f, 0.99f, 1.12f);
		Wobbling = false;
		PhaseStartTime = Time.realtimeSinceStartup;
	}

	private void OnDisable()
	{
		InputCalibration.HideGameObject(HugeGo);
		InputCalibration.HideGameObject(CenterCircle);
		InputCalibration.HideGameObject(GrayCircle);
		InputCalibration.HideGameObject(GrowingCircle);
		InputCalibration.HideGameObject(HardLabel);
	}

	private void Update()
	{
		float num = AudioEngine.Instance.InputLevel();
		if (HugeGo.activeSelf)
		{
			float realtimeSinceStartup = Time.realtimeSinceStartup;
			// The large prompt stays only during the first three seconds and while progress is
			// below 0.3. After that it is hidden and this check no longer runs.
			if (realtimeSinceStartup - PhaseStartTime < 3f && inputMaximumMeasurementProgress < measurementProgressRanges[1])
			{
				WiggleGameObjectPosition(HugeGo, hugeGoOrigo);
			}
			else
			{
				InputCalibration.HideGameObject(HugeGo);
			}
		}
		// The threshold follows the running maximum. With MaxInputLevel at 0.5, levels above 0.175
		// count; if MaxInputLevel is 0, any positive level counts.
		if (num > 0.35f * InputCalibration.MaxInputLevel)
		{
			InputCalibration.MaxInputLevel = ((InputCalibration.MaxInputLevel > num) ? InputCalibration.MaxInputLevel : num);
			inputMaximumMeasurementProgress += 0.007f;
			// Clearing the flag lets the idle wobble start again the next time progress rests at
			// the floor.
			Wobbling = false;
		}
		else if (inputMaximumMeasurementProgress > measurementProgressRanges[0])
		{
			// Decay only runs above the floor, so progress cannot keep falling once it drops to
			// 0.15 or just under it.
			inputMaximumMeasurementProgress -= 0.007f * ShrinkSpeed;
		}
		else if (!Wobbling)
		{
			// At the floor with no loud input, the circle wobbles as a prompt to play.
			StartCoroutine(DoWobble);
		}
		if (inputMaximumMeasurementProgress < measurementProgressRanges[1])
		{
			message = ((ProfileManager.CurrentInstrument == Instrument.BASS) ? "Pluck!" : "Strum!");
			currentColor = Colors.Green;
			targetColor = Colors.Green;
		}
		else if (inputMaximumMeasurementProgress >= measurementProgressRanges[1] && inputMaximumMeasurementProgress < measurementProgressRanges[2])
		{
			message = "Keep going!";
			scaleRange = new Vector2(measurementProgressRanges[1], measurementProgressRanges[2]);
			currentColor = Colors.Green;
			targetColor = Colors.Orange;
		}
		else if (inputMaximumMeasurementProgress >= measurementProgressRanges[2] && inputMaximumMeasurementProgress <= measurementProgressRanges[3])
		{
			message = "Yeah!";
			scaleRange = new Vector2(measurementProgressRanges[2], measurementProgressRanges[3]);
			currentColor = Colors.Orange;
			targetColor = Colors.Red;
			wigglePositionDelta = 10f;
		}
		else if (inputMaximumMeasurementProgress > measurementProgressRanges[3] && inputMaximumMeasurementProgress < measurementProgressRanges[4])
		{
			message = "Perfect!";
			scaleRange = new Vector2(measurementProgressRanges[3], measurementProgressRanges[4]);
			currentColor = Colors.Red;
			targetColor = Colors.Red;
			wigglePositionDelta = 15f;
		}
		else
		{
			// Reached once progress is 1 or more. The rest of Update still runs this frame after
			// the stage is hidden.
			BlingSoundClip.Play(1f, false, false);
			InputCalibration.HideGameObject(gameObject);
			CalibrationPanel.GoToNoNextStage();
		}
		SetInstructionText(InstructionMessage, message, Color.white, 0f, textOrigo.y, 36);
		WiggleGameObjectPosition(InstructionMessage.gameObject, textOrigo, wigglePositionDelta);
		// Progress is mapped across the current band. At 0.4 in the band 0.3 to 0.5 the fade is
		// (0.4 - 0.3) / 0.2 = 0.5, halfway from green to orange. In the first band both colours
		// are green, so the fade has no visible effect.
		colorFade = ScaleBetween(inputMaximumMeasurementProgress, 0f, 1f, scaleRange[0], scaleRange[1]);
		if (inputMaximumMeasurementProgress >= measurementProgressRanges[0])
		{
			GrowingCircle.GetComponent<Image>().color = Color.Lerp(currentColor, targetColor, colorFade);
			SetObjectLocalScaleXY(GrowingCircle, inputMaximumMeasurementProgress);
		}
	}

	/// <summary>
	/// Linear remap of unscaledNum from the range min to max onto minAllowed to maxAllowed. Inputs
	/// outside the source range map outside the target range; Color.Lerp in the caller clamps the
	/// result.
	/// </summary>
	private float ScaleBetween(float unscaledNum, float minAllowed, float maxAllowed, float min, float max)
	{
		return (maxAllowed - minAllowed) * (unscaledNum - min) / (max - min) + minAllowed;
	}

	/// <summary>
	/// Moves the object to origo plus a random offset of up to ±maxOffset on each axis, at most
	/// once per sinceLastWiggleThreshold seconds. lastWiggleTime is shared across calls. While the
	/// large prompt is wiggled first in Update, the instruction text's call in the same frame is
	/// always inside the threshold and does not move.
	/// </summary>
	private void WiggleGameObjectPosition(GameObject go, Vector2 origo, float maxOffset = 5f, float sinceLastWiggleThreshold = 0.08f)
	{
		float realtimeSinceStartup = Time.realtimeSinceStartup;
		if (!(realtimeSinceStartup - lastWiggleTime < sinceLastWiggleThreshold))
		{
			Transform transform = go.transform;
			float num = Random.Range(-1f, 1f) * maxOffset;
			float num2 = Random.Range(-1f, 1f) * maxOffset;
			TransformUtils.OffsetX(transform, origo.x + num);
			TransformUtils.OffsetY(transform, origo.y + num2);
			lastWiggleTime = realtimeSinceStartup;
		}
	}
}
