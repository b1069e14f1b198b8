using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Small helpers of the game's popups.
/// </summary>
public static class Helpers
{
    /// <summary>
    /// Calls the action after the given seconds of unscaled time, so the wait ends while the game is paused
    /// (Time.timeScale 0). The wait runs as a coroutine of the behaviour.
    /// </summary>
    public static void InvokeDelayedActionWithUnscaledDeltaTime(MonoBehaviour behaviour, float seconds, Action action)
    {
        behaviour.StartCoroutine(WaitUnscaledAndCall(seconds, action));
    }

    static IEnumerator WaitUnscaledAndCall(float seconds, Action action)
    {
        yield return new WaitForSecondsRealtime(seconds);
        action();
    }
}
