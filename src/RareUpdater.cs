/*
 * Throttled updater with a single callback slot. Update adds up smoothDeltaTime and, once
 * MinimumTimeBetweenUpdates is reached, passes the total to the callback and restarts the count.
 */
using System;
using UnityEngine;

public class RareUpdater : MonoBehaviour, IUpdater
{
	private float elapsedTime;

	private Action<float> callback;

	public float MinimumTimeBetweenUpdates { get; set; }

	public void AddUpdateCallback(Action<float> updateCallback)
	{
		// Replaces any earlier callback, because only one is held.
		callback = updateCallback;
	}

	public void RemoveUpdateCallback(Action<float> updateCallback)
	{
		if (callback == updateCallback)
		{
			callback = null;
		}
	}

	private void Update()
	{
		elapsedTime += Time.smoothDeltaTime;
		// With a 0.5 s minimum at 60 fps, the callback fires about every 30 frames with about 0.5.
		// The timer resets even when no callback is set.
		if (elapsedTime >= MinimumTimeBetweenUpdates)
		{
			if (callback != null)
			{
				callback(elapsedTime);
			}
			elapsedTime = 0f;
		}
	}
}
