using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ActionStep.Mission
{
    /// <summary>
    /// The script's "minigame_start" step. It only
    /// logs and ends in the same frame: a minigame is started by its own task page, not by the script.
    /// Written from ActionSequence's step table, named as in the left-out ActionSequence.cs.
    /// </summary>
    public class MinigameStartAction : ActionStep
    {
        public MinigameStartAction(Dictionary<string, object> data) : base(data)
        {
        }

        public override IEnumerator Run(object context)
        {
            Debug.Log("Starting minigame.");
            yield break;
        }
    }
}
