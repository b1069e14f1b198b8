using System.Collections.Generic;

/// <summary>
/// The game-wide events about the loaded exercise: listeners register for an event and are
/// called, in the order they registered, each time someone sends it.
/// </summary>
public static class GlobalEventSystem
{
    public enum GlobalEvent
    {
        ExerciseDefinitionChanged,
        ExerciseEvaluationReset,
        ExercisePartChanged,
    }

    public delegate void Listener(UnityEngine.Object sender, string message);

    private static readonly Dictionary<GlobalEvent, List<Listener>> listeners = new Dictionary<GlobalEvent, List<Listener>>();

    public static void RegisterListener(GlobalEvent globalEvent, Listener listener)
    {
        List<Listener> eventListeners;
        if (!listeners.TryGetValue(globalEvent, out eventListeners))
        {
            eventListeners = new List<Listener>();
            listeners[globalEvent] = eventListeners;
        }
        eventListeners.Add(listener);
    }

    /// <summary>Removes the listener once; a listener never registered is ignored.</summary>
    public static void UnregisterListener(GlobalEvent globalEvent, Listener listener)
    {
        List<Listener> eventListeners;
        if (listeners.TryGetValue(globalEvent, out eventListeners))
        {
            eventListeners.Remove(listener);
        }
    }

    public static void SendEvent(GlobalEvent globalEvent, UnityEngine.Object sender, string message)
    {
        List<Listener> eventListeners;
        if (!listeners.TryGetValue(globalEvent, out eventListeners))
        {
            return;
        }
        // A copy, so listeners may register or unregister while the event is sent.
        foreach (Listener listener in eventListeners.ToArray())
        {
            listener(sender, message);
        }
    }
}
