using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ActionStep.Mission
{
    /// <summary>
    /// The script's "minigame_complete" step. It only
    /// logs and ends in the same frame: a minigame reports its own end to its task.
    /// Written from ActionSequence's step table, named as in the left-out ActionSequence.cs.
    /// </summary>
    public class MinigameEndAction : ActionStep
    {
        public MinigameEndAction(Dictionary<string, object> data) : base(data)
        {
        }

        public override IEnumerator Run(object context)
        {
            Debug.Log("Completing minigame.");
            yield break;
        }
    }
}
