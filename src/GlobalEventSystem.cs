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
        List<Listener> list;
        if (!listeners.TryGetValue(globalEvent, out list))
        {
            list = new List<Listener>();
            listeners[globalEvent] = list;
        }
        list.Add(listener);
    }

    /// <summary>Removes the listener once; a listener never registered is ignored.</summary>
    public static void UnregisterListener(GlobalEvent globalEvent, Listener listener)
    {
        List<Listener> list;
        if (listeners.TryGetValue(globalEvent, out list))
        {
            list.Remove(listener);
        }
    }

    public static void SendEvent(GlobalEvent globalEvent, UnityEngine.Object sender, string message)
    {
        List<Listener> list;
        if (!listeners.TryGetValue(globalEvent, out list))
        {
            return;
        }
        // A copy, so listeners may register or unregister while the event is sent.
        foreach (Listener listener in list.ToArray())
        {
            listener(sender, message);
        }
    }
}
