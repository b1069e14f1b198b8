/*
 * Shows an integer in a UI Text, either jumping straight to a new value or counting toward it by
 * one per step. SetValue stores the target, and Update moves the shown value one unit closer at
 * most three times a second, then reformats the text, optionally through FormatString.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimatedNumberDisplay : MonoBehaviour
{
    public Text Text;

    private int currentValue;
    private int lastUpdateTime;

    public int TargetValue { get; private set; }
    public string FormatString { get; set; }

    public void SetValue(int value, bool animate = false)
    {
        this.TargetValue = value;

        if (!animate)
        {
            this.currentValue = this.TargetValue;
            this.UpdateText();
        }
    }

    private void UpdateText()
    {
        if (string.IsNullOrEmpty(this.FormatString))
        {
            this.Text.text = this.currentValue.ToString();
        }
        else
        {
            this.Text.text = string.Format(this.FormatString, this.currentValue);
        }
    }

    private void Update()
    {
        if (this.currentValue == this.TargetValue)
        {
            return;
        }

        // Scaling real seconds by 3 and truncating gives a tick count that rises every third of a
        // second and ignores timeScale, e.g. 1.4 s gives 4.
        int now = (int)(Time.realtimeSinceStartup * 3);

        if (now > this.lastUpdateTime)
        {
            this.StepCurrentValue();
            this.UpdateText();
            this.lastUpdateTime = now;
        }
    }

    private void StepCurrentValue()
    {
        if (this.TargetValue > this.currentValue)
        {
            ++this.currentValue;
        }
        else if (this.TargetValue < this.currentValue)
        {
            --this.currentValue;
        }
    }
}
