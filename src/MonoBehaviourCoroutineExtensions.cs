/*
 * Runs an action after a delay in seconds or frames. An inactive object cannot start a coroutine,
 * so in that case the action runs at once and null is returned.
 */
using System;
using UnityEngine;
using System.Collections;

public static class MonoBehaviourCoroutineExtensions
{
	public static Coroutine DelayedCall (this MonoBehaviour gameObject, float seconds, Action action)
	{
		if (!gameObject.gameObject.activeInHierarchy) {
	        action();
	        return null;
	    }
		// Callers must accept a null Coroutine, since there is nothing to stop when the call
		// already happened.
		return gameObject.StartCoroutine(WaitSecondsAndCall(seconds, action));
	}

	public static Coroutine DelayedCallFrames (this MonoBehaviour gameObject, int delay, Action action)
	{
		if (!gameObject.gameObject.activeInHierarchy) {
            action ();
            return null;
        }
		return gameObject.StartCoroutine(WaitFramesAndCall(delay, action));
	}

	static IEnumerator WaitSecondsAndCall (float seconds, Action action)
	{
		yield return new WaitForSeconds(seconds);
		action();
	}

	static IEnumerator WaitFramesAndCall (int delay, Action action)
	{
		// With a delay of 0 the loop never yields, so StartCoroutine runs the action before it
		// returns.
		for (int i = 0; i < delay; i++)
		{
			yield return null;
		}
		action();
	}
}
