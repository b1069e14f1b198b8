// Stand-in for UnityEngine.AsyncOperation (the Unity engine's handle of background work a coroutine can wait for).
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal Func<bool> doneCheck;
        bool completedRaised;
        Action<AsyncOperation> completedHandlers;

        internal AsyncOperation() { }

        internal static AsyncOperation Done()
        {
            AsyncOperation op = new AsyncOperation();
            op.doneCheck = () => true;
            return op;
        }

        public bool isDone
        {
            get
            {
                bool done = doneCheck == null || doneCheck();
                if (done) RaiseCompleted();
                return done;
            }
        }

        /// <summary>
        /// In this stub progress jumps from 0 straight to 1, while Unity reports fractional
        /// progress while the work runs.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (completedRaised) value(this);
                else completedHandlers += value;
            }
            remove { completedHandlers -= value; }
        }

        internal void RaiseCompleted()
        {
            if (completedRaised) return;
            completedRaised = true;
            Action<AsyncOperation> h = completedHandlers;
            completedHandlers = null;
            if (h != null) h(this);
        }
    }
}
