using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ActionStep
{
    /// <summary>
    /// The script's "highlight" step, no longer supported: it logs a warning when read and does nothing.
    /// Obfuscated name with no plain declaration of this step generation, written from ActionSequence's
    /// step table and the older generation's HighlightActionStep (ActionStep/ActionStep.cs).
    /// </summary>
    public class VOTNFXf : ActionStep
    {
        public VOTNFXf(Dictionary<string, object> data) : base(data)
        {
            Debug.LogWarning("Highlight action step no longer supported.");
        }

        public override IEnumerator Run(object context)
        {
            yield break;
        }
    }
}
