/*
 * Draws a circular progress dial for a count against a target and animates it filling frame by
 * frame. Initialize sets the labels and colours, and it turns count divided by target into a fill
 * goal. Update then moves the circle fill toward that goal at two units per second and moves the
 * knob along the ring. It also counts the label up in proportion and fades in the reached banner
 * once the fill hits the top of its range. Awake empties the dial so the animation starts from
 * zero.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Extensions;

public class DailyGoalDial : MonoBehaviour
{
    private const float MinFillAmount = 0.03f;
    private const float MaxFillAmount = 0.965f;
    private const float BoldCircleThickness = 9f;
    private const float SmallBoldCircleThickness = 3f;

    public Image BoldCircle;
    public Image Knob;
    public Image Glow;
    public Text CountLabel;
    public Text TargetLabel;
    public Text LabelReached;
    public CanvasGroup GoalReached;
    public bool SmallSize;

    [SerializeField]
    private Image knobIcon;

    [SerializeField]
    private Image outline;

    private int currentCount;
    private float targetValue;

    private readonly List<string> labelsReached = new List<string>()
    {
        "GOAL REACHED",
        "GOAL DOUBLED",
        "GOAL TRIPLED",
        "GOAL OWNED"
    };

    private float Value
    {
        set
        {
            // Keeps the fill between 0.03 and 0.965 of the ring: a value of 0.5 becomes 0.4825,
            // and a value of 2 becomes 1.93, which then clamps to 0.965.
            targetValue = Mathf.Max(value, MinFillAmount) * MaxFillAmount;
            targetValue = Mathf.Clamp(targetValue, MinFillAmount, MaxFillAmount);
        }
    }

    public void Initialize(int count, int target)
    {
        currentCount = count;

        TargetLabel.text = SmallSize ? target.ToString() : string.Format("out of <b>{0}</b> stars", target);
        // Needs a non-zero target, because count / target below is integer division.
        Value = (float)count / target;

        if (count > 0)
        {
            Color color = Colors.Green;
            CountLabel.color = color;
            BoldCircle.color = color;
            Knob.color = color;
            outline.color = SmallSize ? Colors.Grey5 : Colors.Grey2;
            knobIcon.color = Colors.Grey2;
        }
        else
        {
            Knob.color = SmallSize ? Colors.Grey5 : Colors.Grey2;
            outline.color = SmallSize ? Colors.Grey5 : Colors.Grey2;
            knobIcon.color = SmallSize ? Colors.Grey2 : Colors.White;            
            CountLabel.color = Colors.White;
        }

        // Check how many more times goal has been reached
        var goalReachedBonus = count / target;
        if (goalReachedBonus > 0 && LabelReached != null)
        {
            // Update the "Goal reached" text to goal doubled/tripled/owned
            LabelReached.text = labelsReached[Mathf.Clamp(goalReachedBonus, 1, labelsReached.Count) - 1];
        }
    }

    private void Awake()
    {
        BoldCircle.fillAmount = 0f;
        CountLabel.text = string.Empty;
        TargetLabel.text = string.Empty;
        Value = 0f;

        if (GoalReached != null)
        {
            GoalReached.alpha = 0f;
        }
    }

    private void Update()
    {
        if (BoldCircle.fillAmount < targetValue)
        {
            var currentValue = BoldCircle.fillAmount;
            // Grows by 2 per second, clamped so it never passes the target fill or 0.965.
            currentValue += Time.deltaTime * 2f;
            currentValue = Mathf.Clamp(currentValue, MinFillAmount, targetValue < MaxFillAmount ? targetValue : MaxFillAmount);

            // Goal reached text
            if (currentValue >= MaxFillAmount && GoalReached != null)
            {
                GoalReached.FadeIn(4f);
            }

            // Knob
            var radius = BoldCircle.rectTransform.GetWidth() * 0.5f - (SmallSize ? SmallBoldCircleThickness : BoldCircleThickness);
            // At fill 0 the angle is -π/2, which puts the knob at (0, -radius); a rising fill
            // moves it clockwise.
            var angle = -(currentValue + 0.25f) * Mathf.PI * 2;
            float x = radius * Mathf.Cos(angle);
            float y = radius * Mathf.Sin(angle);
            Knob.rectTransform.anchoredPosition = new Vector2(x, y);

            // Bold circle and label value
            var currentPercentage = currentValue / targetValue;
            CountLabel.text = ((int)(currentCount * currentPercentage)).ToString();
            BoldCircle.fillAmount = currentValue;
        }
    }
}
