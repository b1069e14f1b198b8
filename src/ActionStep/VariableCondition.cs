/*
 * A step that passes any step data to the base constructor, and whose Run ends at once without
 * acting.
 */
using System.Collections;
using System.Collections.Generic;

namespace ActionStep
{
    public class VariableCondition : ActionStep
    {
        [System.Diagnostics.DebuggerHidden]
        public override IEnumerator Run(System.Object environment){
            yield break;
        }

        public VariableCondition(Dictionary<string, object> data) : base(data) {
        }
    }
}
