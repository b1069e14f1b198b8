using System.Collections;
using System.Collections.Generic;

namespace ActionStep
{
    /// <summary>
    /// One step of an action script, built from the step's JSON settings. The runner runs a step as a
    /// coroutine with the script's context and may interrupt it when it jumps elsewhere.
    /// </summary>
    public abstract class ActionStep
    {
        /// <summary>The step's optional "id", the name a jump looks it up by (null when not given).</summary>
        public string Id { get; private set; }

        protected ActionStep(Dictionary<string, object> data)
        {
            Id = data == null ? null : ConversionHelper.Get<string>(data, "id", true, null);
        }

        public abstract IEnumerator Run(object context);

        /// <summary>Called by the runner when it jumps away while this step is running.</summary>
        public virtual void Interrupt()
        {
        }

        /// <summary>Reads one setting; a missing or unconvertible one throws unless it is optional.</summary>
        protected static T Get<T>(Dictionary<string, object> data, string key, bool optional = false, T fallback = default(T))
        {
            return ConversionHelper.Get<T>(data, key, optional, fallback);
        }
    }
}
