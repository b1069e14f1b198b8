// Stand-in for UnityEngine.Coroutine (the Unity engine's handle of a running coroutine; EngineLoop steps it).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { None, NextFrame, Seconds, EndOfFrame, FixedUpdate, OtherCoroutine, Operation }

        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool finished;
        internal Wait wait;
        internal float resumeAt;
        internal Coroutine waitingFor;
        internal AsyncOperation operation;
        internal int lastStepFrame = -1;

        internal Coroutine() { }
    }
}
