using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Hooks a callback to one pointer/drag event of a UI object: the object's EventTrigger (added
/// when it has none) gets an entry of that event type calling the callback, with or without the
/// event data.
/// </summary>
public static class EventTriggerHelper
{
    public static void AddEventTrigger(this GameObject gameObject, EventTriggerType eventType, UnityAction<BaseEventData> callback)
    {
        EventTrigger trigger = gameObject.GetComponent<EventTrigger>();
        if (trigger == null)
        {
            trigger = gameObject.AddComponent<EventTrigger>();
        }
        var entry = new EventTrigger.Entry { eventID = eventType };
        entry.callback.AddListener(callback);
        trigger.triggers.Add(entry);
    }

    public static void AddEventTrigger(this GameObject gameObject, EventTriggerType eventType, UnityAction callback)
    {
        AddEventTrigger(gameObject, eventType, eventData => callback());
    }
}
