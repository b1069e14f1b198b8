using System;
using UnityEngine;

/// <summary>
/// RareUpdater rate limits how often a callback can happen through the <see cref="IUpdater"/> to once at an interval and not every frame.
/// </summary>
public class RareUpdater : MonoBehaviour, IUpdater
{
    public float MinimumTimeBetweenUpdates { get; set; }

    private float elapsedTime;
    private Action<float> callback;

    /// <summary>
    /// Holds one callback only. Adding another replaces the previous one.
    /// </summary>
    public void AddUpdateCallback(Action<float> callback)
    {
        this.callback = callback;
    }

    public void RemoveUpdateCallback(Action<float> callback)
    {
        if (this.callback == callback)
            this.callback = null;
    }

    private void Update()
    {
        elapsedTime += Time.smoothDeltaTime;
        // The callback gets the whole elapsed time. With a 0.5 s minimum and 0.2 s frames, it
        // fires on the third frame with about 0.6. The default of 0 fires every frame.
        if (elapsedTime >= MinimumTimeBetweenUpdates)
        {
            if (callback != null)
                callback(elapsedTime);
            elapsedTime = 0;
        }
    }
}
