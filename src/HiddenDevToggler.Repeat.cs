using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Five taps within 0.8 seconds of each other call ToggleHiddenDevFeature.
/// </summary>
public abstract class HiddenDevToggler : MonoBehaviour
{
    private const int NumPressesNeededForSwitch = 5;
    private readonly List<float> buttonHitTimes = new List<float>();

    private void Start()
    {
        buttonHitTimes.Capacity = NumPressesNeededForSwitch;
    }

    private void OnEnable()
    {
        // Taps from before the object was disabled do not count.
        buttonHitTimes.Clear();
    }

    /// <summary>OnClick() event handler for the button on which this behavior is attached to</summary>
    public void OnClick()
    {
        IncreaseHitCount();
    }

    private void IncreaseHitCount()
    {
        // Remove timestamp of oldest hit if our queue is full
        if (buttonHitTimes.Count > NumPressesNeededForSwitch - 1)
        {
            buttonHitTimes.RemoveAt(0);
        }
        // Real time is used, so a paused timeScale does not affect tap timing.
        buttonHitTimes.Add(Time.realtimeSinceStartup);

        // If all N presses happened within 0.8 seconds, toggle the hidden feature
        if (buttonHitTimes.Count == NumPressesNeededForSwitch &&
            buttonHitTimes[0] + NumPressesNeededForSwitch * 0.16f > buttonHitTimes[NumPressesNeededForSwitch - 1])
        {
            ToggleHiddenDevFeature();
            // Cleared so that a sixth tap does not toggle again; five fresh taps are needed.
            buttonHitTimes.Clear();
        }
    }

    protected abstract void ToggleHiddenDevFeature();
}
