/*
 * Toggles a hidden developer feature, defined by a subclass, when the attached button is clicked
 * five times within 0.8 seconds. The last five click times are kept in a sliding list, which is
 * cleared on each enable and after a toggle so older clicks never count again.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class HiddenDevToggler : MonoBehaviour
{
    private const int NumPressesNeededForSwitch = 5;

    private List<float> buttonHitTimes = new List<float>();

    private void Start()
    {
        buttonHitTimes.Capacity = NumPressesNeededForSwitch;
    }

    private void OnEnable()
    {
        buttonHitTimes.Clear();
    }

    public void OnClick()
    {
        IncreaseHitCount();
    }

    private void IncreaseHitCount()
    {
        // Drops the oldest time once five are held, keeping a window of the latest five.
        if (buttonHitTimes.Count > NumPressesNeededForSwitch - 1)
        {
            buttonHitTimes.RemoveAt(0);
        }

        buttonHitTimes.Add(Time.realtimeSinceStartup);

        if (buttonHitTimes.Count == NumPressesNeededForSwitch)
        {
            // Clicks at 10.0, 10.2, 10.4, 10.6 and 10.7 toggle, because 10.0 plus 0.8 exceeds
            // 10.7; realtimeSinceStartup is not affected by time scale.
            var isFiveClicksInSmallTime = buttonHitTimes[0] + 0.8f > buttonHitTimes[NumPressesNeededForSwitch - 1];
            if (isFiveClicksInSmallTime)
            {
                ToggleHiddenDevFeature();
                buttonHitTimes.Clear();
            }
        }
    }

    protected abstract void ToggleHiddenDevFeature();
}
