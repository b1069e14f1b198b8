/*
 * Reads the required "to" target from the step data. On Run it asks the shared ScriptRunner to
 * jump there, and finishes within the coroutine's first step.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace ActionStep
{
    public class JumpToAction : ActionStep
    {
        string to;

        public JumpToAction(Dictionary<string, object> data) : base(data) {
            to = Get<string>(data, "to", optional: false);
        }

        [System.Diagnostics.DebuggerHidden]
        public override IEnumerator Run(System.Object environment){
            Debug.Log("Jump to " + to);
            ScriptRunner runner = ScriptRunner.Instance;
            // The jump itself is left to the runner; this step only hands over the name.
            runner.JumpToAction(to);
            yield break;
        }
    }
}
