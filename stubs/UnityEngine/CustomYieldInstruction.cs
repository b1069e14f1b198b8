// Stand-in for UnityEngine.CustomYieldInstruction (the Unity engine's user-defined coroutine wait: it waits
// while keepWaiting is true).
using System.Collections;

namespace UnityEngine
{
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext() { return keepWaiting; }

        public virtual void Reset() { }
    }
}
