using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This is a UI element that serves as a fillable dial which can be used to
/// visualize some progress or value.
/// </summary>
[RequireComponent(typeof(Image))]
public class GenericMetricDial : MonoBehaviour
{
    /// <summary>
    /// Value 0 maps to fill 0.077 and 1 maps to 0.919. For example, 0.5 gives 0.077 + 0.5 * 0.842 =
    /// 0.498.
    /// </summary>
    private const float MinFillAmount = 0.077f;
    private const float MaxFillAmount = 0.919f;

    public Text Percentage;
    public Image DialImage;

    /// <summary>
    /// Each range contains the lower bound below which this range turns off and
    /// the color representing this range.
    /// </summary>
    public RangeColor[] RangeColors;

    /// <summary>
    /// Value of 0 - 1. Changing the value will change the color followed by the fill amount.
    /// </summary>
    public float Value {
        // The getter returns the mapped fill amount, such as 0.498 after setting 0.5.
        get { return this.DialImage.fillAmount; }
        set
        {
            value = Mathf.Clamp01(value);

            // Takes the last range whose BottomCap is at or below the value, so RangeColors must
            // be sorted ascending. Last() throws if no entry matches.
            var range = this.RangeColors.Last(r => r.BottomCap <= value);

            this.DialImage.fillAmount = MinFillAmount + value * (MaxFillAmount - MinFillAmount);
            this.DialImage.color = range.Color;
            // The cast truncates, so 0.999 shows as 99%.
            this.Percentage.text = string.Format(@"{0}<size=12>%</size>", (int)(value * 100));
        }
    }

    [Serializable]
    public class RangeColor
    {
        public float BottomCap;
        public Color Color;
    }
}
