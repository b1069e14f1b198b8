using System;

/// <summary>
/// Calls registered callbacks on its own schedule, handing each the time that passed since its
/// last call.
/// </summary>
public interface IUpdater
{
    void AddUpdateCallback(Action<float> updateCallback);
    void RemoveUpdateCallback(Action<float> updateCallback);
}
