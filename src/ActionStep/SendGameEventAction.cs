using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ActionStep
{
    /// <summary>
    /// The script's "sendGameEvent" step: sends the game-wide event "name" (a GlobalEventSystem event)
    /// with the optional "message", and ends at once, as the "goTo" step sends its event to the menu
    /// navigator. An unknown event name only logs a warning.
    /// Written from ActionSequence's step table, named as in the left-out ActionSequence.cs.
    /// </summary>
    public class SendGameEventAction : ActionStep
    {
        readonly string eventName;
        readonly string message;

        public SendGameEventAction(Dictionary<string, object> data) : base(data)
        {
            eventName = Get<string>(data, "name");
            message = Get<string>(data, "message", true, null);
        }

        public override IEnumerator Run(object context)
        {
            Debug.Log("Game event: " + eventName);
            if (!Enum.IsDefined(typeof(GlobalEventSystem.GlobalEvent), eventName))
            {
                Debug.LogWarning("Unknown game event " + eventName);
                yield break;
            }
            GlobalEventSystem.SendEvent((GlobalEventSystem.GlobalEvent)Enum.Parse(typeof(GlobalEventSystem.GlobalEvent), eventName), null, message);
        }
    }
}
