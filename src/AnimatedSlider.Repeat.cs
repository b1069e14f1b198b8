/*
 * Slider that either sets a new value at once or, when animated, moves toward it in Update each
 * frame through Interpolation.StepSmallSlow while the two differ.
 */
using UnityEngine.UI;
using Drasaren.DSPUtilities;

public class AnimatedSlider : Slider
{
    public float TargetValue { get; private set; }

    public void SetValue(float value, bool animate = false)
    {
        this.TargetValue = value;

        if (!animate)
        {
            base.value = this.TargetValue;
        }
    }

    private void Update()
    {
        if (base.value != this.TargetValue)
        {
            base.value = Interpolation.StepSmallSlow(base.value, this.TargetValue);
        }
    }
}
