/*
 * Round-robin updater that invokes one registered callback per frame, cycling through the list.
 * Each frame's smoothDeltaTime is added to every callback's accumulator, and a callback receives
 * and then clears its own total when its turn comes. With three callbacks at 60 fps, each runs
 * every third frame with about 0.05 s.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SequencedUpdater : MonoBehaviour, IUpdater
{
	private class TimedCallback
	{
		private Action<float> callback;

		private float accumulatedTime;

		public TimedCallback(Action<float> callback)
		{
			this.callback = callback;
		}

		public void AddTime(float deltaTime)
		{
			accumulatedTime += deltaTime;
		}

		public void Invoke()
		{
			if (callback != null)
			{
				callback(accumulatedTime);
			}
			accumulatedTime = 0f;
		}

		public bool Wraps(Action<float> callback)
		{
			return this.callback == callback;
		}
	}

	private int callbackIndex;

	private List<TimedCallback> updateCallbacks = new List<TimedCallback>();

	public void AddUpdateCallback(Action<float> updateCallback)
	{
		// Duplicate registrations are kept as separate entries, each taking its own turn.
		updateCallbacks.Add(new TimedCallback(updateCallback));
	}

	public void RemoveUpdateCallback(Action<float> updateCallback)
	{
		for (int i = 0; i < updateCallbacks.Count; i++)
		{
			if (updateCallbacks[i].Wraps(updateCallback))
			{
				// Removes only the first matching entry. Later entries shift down, so the rotation
				// can skip one that turn.
				updateCallbacks.RemoveAt(i);
				break;
			}
		}
	}

	private void Update()
	{
		if (updateCallbacks.Count != 0)
		{
			// Wraps after the last entry or after removals shrink the list below the index.
			if (callbackIndex >= updateCallbacks.Count)
			{
				callbackIndex = 0;
			}
			// Time is added before the call, so the invoked callback's total includes the current
			// frame.
			AddAdvancedTime(Time.smoothDeltaTime);
			updateCallbacks[callbackIndex].Invoke();
			callbackIndex++;
		}
	}

	private void AddAdvancedTime(float deltaTime)
	{
		for (int i = 0; i < updateCallbacks.Count; i++)
		{
			updateCallbacks[i].AddTime(deltaTime);
		}
	}
}
