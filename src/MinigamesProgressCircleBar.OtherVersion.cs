/*
 * Shows a 0 to 1 value as a circular fill and a rounded percentage; 0.456 shows 46%, and 1.3 is
 * clamped to 100%.
 */
using UnityEngine;
using UnityEngine.UI;

public class MinigamesProgressCircleBar : MonoBehaviour
{
    private const float AnimationSpeed = 5.0f;

    public Image Fill;
    public Text ValueText;

    public void SetValue(float value)
    {
        value = Mathf.Clamp(value, 0.0f, 1.0f);

        Fill.fillAmount = value;
        ValueText.text = Mathf.RoundToInt(value * 100) + "%";
    }
}
