using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ActionStep
{
    /// <summary>
    /// The script's "waitTime" step: waits "seconds" (0 when not given), in pieces of at most a second so
    /// that a jump elsewhere (Interrupt) ends it within a second.
    /// Obfuscated name with no plain declaration of this step generation, written from ActionSequence's
    /// step table and the older generation's WaitActionStep (ActionStep/ActionStep.cs).
    /// </summary>
    public class LUSUAWf : ActionStep
    {
        readonly float waitSeconds;
        bool interrupted;

        public LUSUAWf(Dictionary<string, object> data) : base(data)
        {
            waitSeconds = Get<float>(data, "seconds", true, 0f);
        }

        public override IEnumerator Run(object context)
        {
            Debug.Log("Waiting " + waitSeconds + " seconds.");
            interrupted = false;
            float elapsed = 0f;
            while (elapsed < waitSeconds)
            {
                float piece = Mathf.Min(waitSeconds - elapsed, 1f);
                yield return new WaitForSeconds(piece);
                if (interrupted)
                {
                    yield break;
                }
                elapsed += piece;
            }
        }

        public override void Interrupt()
        {
            interrupted = true;
        }
    }
}
