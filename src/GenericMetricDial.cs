/*
 * Shows a value as a radial image fill plus text labels, either set at once or animated with a
 * DOTween tween. The range overload of Initialize stores the bounds and mode. The public SetValue
 * methods clamp the value and either start a tween or apply it directly. Both paths end in the
 * three-argument SetValue, which stores the value, rewrites the labels and maps the value's
 * position in the range onto the fill. Until a max is given, SetValue does nothing, while
 * SetValue01 always works in 0 to 1.
 */
using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GenericMetricDial : MonoBehaviour
{
    public enum DisplayMode
    {
        SimpleValue,
        RoundedValue,
        Percentage
    }

    [Serializable]
    public class LabelColorRange
    {
        public float BottomCap;
        public Color Color;
    }

    protected const float MaxValueTweenDurationInSeconds = 0.75f;
    protected const float MinValueTweenDurationInSeconds = 0.35f;

    private const float MinFillAmount = 0.077f;
    private const float MaxFillAmount = 0.919f;

    [SerializeField]
    private Text valueLabel;

    [SerializeField]
    private Text maxValueLabel;

    [SerializeField]
    private Image fillImage;

    [SerializeField]
    private LabelColorRange[] rangeColors;

    [SerializeField]
    private DisplayMode displayMode;

    private float value;

    private float minValue;

    /// <summary>
    /// Null until the range overload of Initialize runs; while it is null, the public SetValue
    /// ignores calls and no max label text is written.
    /// </summary>
    private float? maxValue;

    private Tween valueTween;

    private float Value
    {
        get { return value; }
    }

    /// <summary>
    /// Initializes the with the specified display mode and the parameters of the dial.
    /// </summary>
    /// <param name="mode">Display mode.</param>
    /// <param name="max">Max.</param>
    /// <param name="min">Minimum. 0 is set by default</param>
    public void Initialize(DisplayMode mode, float max, float min = 0f)
    {
        maxValue = max;
        // The current value also starts at the lower bound, so the first animated change tweens
        // from the bottom of the range.
        minValue = value = min;
        Initialize(mode);
    }

    public void Initialize(DisplayMode mode)
    {
        displayMode = mode;
    }

    public void SetValue(float value, bool animate = false, bool shouldClamp = true)
    {
        if (!maxValue.HasValue) return;

        SetValue(value, maxValue.Value, minValue, animate, shouldClamp);
    }

    public void SetValue01(float value, bool animate = false)
    {
        SetValue(value, 1f, 0f, animate);
    }

    protected void SetLabelColor(Color32 color)
    {
        valueLabel.color = color;

        if (maxValueLabel != null)
        {
            maxValueLabel.color = color;
        }
    }

    private void SetValue(float val, float max, float min, bool animate, bool shouldClamp = true)
    {
        if (valueTween != null)
        {
            valueTween.Kill();
        }

        if (shouldClamp)
        {
            val = Mathf.Clamp(val, min, max);
        }

        if (animate)
        {
            // Duration in seconds equals the change as a fraction of the range, kept between 0.35
            // and 0.75. On 0 to 100, a step from 20 to 45 gives 0.25 and is raised to 0.35, and a
            // full sweep gives 0.75.
            var tweenTime = Mathf.Clamp(Mathf.Abs(val - value) / Mathf.Abs(max - min),
                                        MinValueTweenDurationInSeconds,
                                        MaxValueTweenDurationInSeconds);

            // Each tween step goes through the three-argument overload, so labels and fill follow
            // the animated value; killing the old tween above keeps it from overwriting the new
            // one.
            valueTween = DOTween.To(x => SetValue(x, max, min), value, val, tweenTime).SetEase(Ease.OutQuad);
        }
        else
        {
            SetValue(val, max, min);
        }
    }

    private void SetValue(float val, float max, float min)
    {
        value = val;

        SetLabels(val);
        // Normalizes to a 0 to 1 fraction of the range: with min 0 and max 200, a value of 50
        // gives 0.25.
        Fill((val - min) / (max - min));
    }

    private void SetLabels(float val)
    {
        switch (displayMode)
        {
            case DisplayMode.SimpleValue:
                valueLabel.text = val.ToString();

                if (maxValue.HasValue && maxValueLabel != null)
                {
                    maxValueLabel.text = maxValue.Value.ToString();
                }

                break;

            case DisplayMode.RoundedValue:
                valueLabel.text = Mathf.Round(val).ToString();

                if (maxValue.HasValue && maxValueLabel != null)
                {
                    maxValueLabel.text = Mathf.Round(maxValue.Value).ToString();
                }

                break;

            case DisplayMode.Percentage:
                // Treats the raw value as a 0 to 1 ratio, so 0.426 shows as 42, with the percent
                // sign drawn through rich text at half the label's font size.
                valueLabel.text = string.Format("{0}<size={1}>%</size>", (int)(Mathf.Clamp01(val) * 100), valueLabel.fontSize * 0.5f);
                break;
        }
    }

    private void Fill(float val)
    {
        // Maps the fraction into the 0.077 to 0.919 fill span, so 0.5 gives 0.077 + 0.5 × 0.842 =
        // 0.498.
        fillImage.fillAmount = MinFillAmount + val * (MaxFillAmount - MinFillAmount);

        if (rangeColors.Length > 0)
        {
            // Takes the last entry in array order whose cap is at or below the fraction. With caps
            // 0, 0.5 and 0.8, a fraction of 0.6 picks 0.5. LINQ's Last throws if no entry
            // qualifies.
            var rangeColor = rangeColors.Last(x => x.BottomCap <= val);
            fillImage.color = rangeColor.Color;
        }
    }
}
