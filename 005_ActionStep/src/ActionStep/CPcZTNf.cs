using System.Collections;
using System.Collections.Generic;

namespace ActionStep
{
    /// <summary>
    /// The script's "stop" step: stops the script runner; the script ends after this step.
    /// Obfuscated name with no plain declaration of this step generation, written from ActionSequence's
    /// step table and the older generation's StopActionStep (ActionStep/ActionStep.cs).
    /// </summary>
    public class CPcZTNf : ActionStep
    {
        public CPcZTNf(Dictionary<string, object> data) : base(data)
        {
        }

        public override IEnumerator Run(object context)
        {
            SingletonBehaviour<ScriptRunner>.Instance.Stop();
            yield break;
        }
    }
}
