/*
 * Base class for the calibration stages. It holds static input levels that persist as stages take
 * turns, along with text and visibility helpers and a scale wobble coroutine.
 * InitializeInputLevels seeds the levels; the maximum stage raises MaxInputLevel and the noise
 * floor stage lowers MinInputLevel. ApplyInputLevels then turns them into input gain and a noise
 * floor, stores them in preferences, logs them and applies them to the audio effects.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DSP;

public class InputCalibration : MonoBehaviour
{
    private const float MaxInputLevelInitMultiplier = 5f;

    /// <summary>
    /// These are static, so every stage object reads and writes the same pair.
    /// </summary>
    public static float MaxInputLevel = 0f;
    public static float MinInputLevel = 0f;

    public GameObject GrowingCircle;
    public GameObject WaitingCircle;
    public Text InstructionMessage;

    public InputCalibrationPanel CalibrationPanel;
    public NativeAudioClip BlingSoundClip;

    public float PhaseStartTime;
    public float ShrinkSpeed;
    public IEnumerator DoWobble;
    public bool Wobbling;

    private enum WobbleDirection
    {
        Grow,
        Shrink
    }

    private WobbleDirection wobbleDirection = WobbleDirection.Shrink;

    public void InitializeInputLevels()
    {
        // Seeds the maximum at 5× the current level. A reading of 0.02 gives 0.1, so the maximum
        // stage's first loud threshold is 0.035.
        MaxInputLevel = AudioEngine.Instance.InputLevel() * MaxInputLevelInitMultiplier;
        // Seeding at 1 lets the first quiet reading below 1 replace it.
        MinInputLevel = 1f;
    }

    public void ApplyInputLevels()
    {
        // The zero check avoids dividing by zero. Gain is the reciprocal of the peak, so a maximum
        // of 0.25 gives a gain of 4.
        MaxInputLevel = (MaxInputLevel == 0f) ? 1f : MaxInputLevel;
        float userInputGain = 1f / MaxInputLevel;

        PreferenceManager.Instance.LastCalibratedDevice = AudioEngine.Instance.SelectedInputDevice();
        PreferenceManager.Instance.UserInputGain = userInputGain;
        PreferenceManager.Instance.UserInputNoiseFloor = MinInputLevel;

        Analytics.Log("calibration input maximum", MaxInputLevel.ToString("0.000000"), "", null, true);
        Analytics.Log("calibration input minimum", MinInputLevel.ToString("0.000000"), "", null, true);

        AudioEffectsManager.SetInputGain(userInputGain);
        AudioEffectsManager.SetNoiseFloor(MinInputLevel);
    }

    public void SetInstructionText(Text text, string words, Color32 col, float offsetX = 0f, float offsetY = 0f, int fontSize = 36)
    {
        text.text = words;
        text.fontSize = fontSize;
        text.color = col;

        text.transform.SetLocalPositionY(offsetY);
        text.transform.SetLocalPositionX(offsetX);
    }

    public static void ShowGameObject(GameObject go)
    {
        go.SetActive(true);
    }

    public static void HideGameObject(GameObject go)
    {
        // Only objects that are active themselves are deactivated; objects already inactive are
        // left alone.
        if (go.activeSelf)
        {
            go.SetActive(false);
        }
    }

    /// <summary>
    /// Oscillates the object's scale between SHRINK_LIMIT and GROW_LIMIT times its scale at the
    /// first run, moving fixedDeltaTime × speed per frame. The direction is an instance field and
    /// starts at Shrink, so it carries over between runs. The loop ends when the object is
    /// deactivated or Wobbling is cleared.
    /// </summary>
    public IEnumerator Wobble(GameObject obj, float WOBBLE_SPEED = 0.1f, float SHRINK_LIMIT = 0.97f, float GROW_LIMIT = 1.03f)
    {
        float scaleX = obj.transform.localScale.x;

        float maxScaleX = scaleX * GROW_LIMIT;
        float minScaleX = scaleX * SHRINK_LIMIT;

        Wobbling = true;

        while (obj.activeSelf && Wobbling)
        {
            if (wobbleDirection == WobbleDirection.Grow)
            {
                scaleX += Time.fixedDeltaTime * WOBBLE_SPEED;
            }
            else if (wobbleDirection == WobbleDirection.Shrink)
            {
                scaleX -= Time.fixedDeltaTime * WOBBLE_SPEED;
            }

            if (scaleX >= maxScaleX)
            {
                wobbleDirection = WobbleDirection.Shrink;
            }
            else if (scaleX <= minScaleX)
            {
                wobbleDirection = WobbleDirection.Grow;
            }

            SetObjectLocalScaleXY(obj, scaleX);
            yield return null;
        }
    }

    public void SetObjectLocalScaleXY(GameObject go, float scale)
    {
        if (go == null) return;
        // The two-argument constructor sets z to 0.
        Vector3 newScale = new Vector3(scale,scale);
        go.transform.localScale = newScale;
    }
}
