/*
 * A Slider that jumps straight to a new target, or with animate set, eases its value toward the
 * target each frame.
 */
using Drasaren;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AnimatedSlider : Slider
{
	public float TargetValue { get; private set; }

	public void SetValue(float value, bool animate = false)
	{
		TargetValue = value;

		if (!animate)
		{
			this.value = TargetValue;
		}
	}

	void Update()
	{
		if (this.value != TargetValue)
		{
			this.value = Drasaren.DSPUtilities.Interpolation.StepSmallSlow(this.value, TargetValue);
		}
	}
}
