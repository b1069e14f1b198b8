using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace ActionStep
{
    /// <summary>
    /// ActionStep that implements a GoBackToPreviousJump. Asks the script runner to go back to the previous jump.
    /// </summary>
    public class GoBackToPreviousJump : ActionStep
    {

        private string _from_block;
        
        /// Build the GoBackToPreviousJump step.
        /// 
        /// @param fields from JSON the block to go back from
        public GoBackToPreviousJump(Dictionary<string, object> fields) : base(fields)
        {
            // The "from" field is required. It names the block being left.
            _from_block = Get<string>(fields, "from", optional: false);
        }

        /// Runs the GoBackToPreviousJump ActionStep.
        [System.Diagnostics.DebuggerHidden]
        public override IEnumerator Run(System.Object environment)
        {
            Debug.Log("GoBackToPreviousJump from " + _from_block);

            ScriptRunner runner = ScriptRunner.Instance;

            // Only the block being left is passed. Where to return is left to the runner, and the
            // step finishes in the same frame.
            runner.GoBackToPreviousJump(_from_block);
            yield break;
        }

    }
}
