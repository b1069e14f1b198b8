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
    /// Obfuscated name with no plain declaration, written from ActionSequence's step table.
    /// </summary>
    public class WFeHBRf : ActionStep
    {
        readonly string eventName;
        readonly string message;

        public WFeHBRf(Dictionary<string, object> data) : base(data)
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
