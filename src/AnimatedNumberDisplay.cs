/*
 * Shows an integer in a Text, and when asked to animate, moves the shown value one step at a time
 * toward the target, about three steps per second, reformatting the text on each step.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimatedNumberDisplay : MonoBehaviour
{
	public Text Text;

	public int TargetValue { get; private set; }
	private int currentValue;
	private int lastUpdateTime;

	public string FormatString { get; set; }

	public void SetValue(int value, bool animate = false)
	{
		TargetValue = value;

		if (!animate)
		{
			currentValue = TargetValue;
			UpdateText();
		}
	}

	void UpdateText()
	{
		if (string.IsNullOrEmpty(FormatString))
		{
			Text.text = currentValue.ToString();
		}
		else
		{
			Text.text = string.Format(FormatString, currentValue);
		}
	}

	void Update()
	{
		if (currentValue == TargetValue)
		{
			return;
		}

		// Scaling real time by three and truncating changes the value once per third of a second.
		// For example, going from 3 to 7 takes four ticks, roughly 1.3 s.
		var time = (int)(Time.realtimeSinceStartup * 3f);

		if (time > lastUpdateTime)
		{
			StepCurrentValue();
			UpdateText();

			lastUpdateTime = time;
		}
	}

	void StepCurrentValue()
	{
		if (TargetValue > currentValue)
		{
			currentValue++;
		}
		else if (TargetValue < currentValue)
		{
			currentValue--;
		}
	}
}
