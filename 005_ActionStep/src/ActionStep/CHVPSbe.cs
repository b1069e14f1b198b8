using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ActionStep
{
    /// <summary>
    /// The script's "unhighlight" step, no longer supported: it logs a warning when read and does nothing.
    /// Obfuscated name with no plain declaration of this step generation, written from ActionSequence's
    /// step table and the older generation's UnhighlightActionStep (ActionStep/ActionStep.cs).
    /// </summary>
    public class CHVPSbe : ActionStep
    {
        public CHVPSbe(Dictionary<string, object> data) : base(data)
        {
            Debug.LogWarning("Unhighlight action step no longer supported.");
        }

        public override IEnumerator Run(object context)
        {
            yield break;
        }
    }
}
