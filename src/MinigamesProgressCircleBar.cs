/*
 * Shows a 0–1 value as a fill and a percent label: 0.456 shows 46%, and 1.3 is clamped to 100%.
 */
using UnityEngine;
using UnityEngine.UI;

public class MinigamesProgressCircleBar : MonoBehaviour
{
    public Image Fill;
    public Text ValueText;

    public void SetValue(float value)
    {
        value = Mathf.Clamp(value, 0, 1);
        Fill.fillAmount = value;
        ValueText.text = Mathf.RoundToInt(value * 100) + "%";
    }
}
