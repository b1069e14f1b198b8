using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// SequencedUpdater cycles through its added callbacks one by one giving each callback equal amount of time advanced.
/// Time advanced means the delta between when the callback is called and the previous called callback.
/// Added callbacks will always be called at least once
/// </summary>
public class SequencedUpdater : MonoBehaviour, IUpdater
{
    /// <summary>
    /// Accumulates time since its own last Fire, so a callback that is skipped for several frames
    /// receives their combined time.
    /// </summary>
    private class UpdateTimer
    {
        private Action<float> callback;
        private float advancedTime;

        public UpdateTimer(Action<float> callback)
        {
            this.callback = callback;
        }

        /// <summary>
        /// Add delta to the accumulated delta.
        /// </summary>
        /// <param name="delta"></param>
        public void AddDelta(float delta)
        {
            advancedTime += delta;
        }

        /// <summary>
        /// Update the timer.
        /// </summary>
        public void Fire()
        {
            if (callback != null)
                callback(advancedTime);
            advancedTime = 0;
        }

        public bool HasCallback(Action<float> callback)
        {
            return this.callback == callback;
        }
    }

    private int callbackIndex;
    private List<UpdateTimer> updateCallbacks = new List<UpdateTimer>();

    /// <summary>
    /// Add callback to update.
    /// Invariant: Added callback will be called at least once.
    /// </summary>
    /// <param name="callback"></param>
    public void AddUpdateCallback(Action<float> callback)
    {
        // New callbacks go to the end of the list, so each is reached within one full pass of the
        // list.
        updateCallbacks.Add(new UpdateTimer(callback));
    }

    public void RemoveUpdateCallback(Action<float> callback)
    {
        for (int i = 0; i < updateCallbacks.Count; ++i)
        {
            if (updateCallbacks[i].HasCallback(callback))
            {
                // Removes only the first timer holding this delegate.
                updateCallbacks.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Fires one callback per frame, in round-robin order. With 3 callbacks and 16 ms frames, each
    /// fires every third frame with about 48 ms.
    /// </summary>
    private void Update()
    {
        if (updateCallbacks.Count == 0)
            return;

        // Wraps the index here rather than after incrementing, so it is still valid after removals
        // shrink the list.
        if (callbackIndex >= updateCallbacks.Count)
            callbackIndex = 0;

        // Time is added to every timer before firing, so the fired callback includes the current
        // frame.
        AddAdvancedTime(Time.smoothDeltaTime);
        updateCallbacks[callbackIndex].Fire();
        ++callbackIndex;
    }

    private void AddAdvancedTime(float delta)
    {
        for (int i = 0; i < updateCallbacks.Count; ++i)
            updateCallbacks[i].AddDelta(delta);
    }
}
