// Stand-in for UnityEngine.Events.UnityEventBase: the common base of UnityEvent and UnityEvent<T...>, holding its runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        // Runtime listeners, in the order they were added. Persistent (inspector) listeners come from scenes, which are not loaded here.
        private readonly List<Delegate> listeners = new List<Delegate>();

        protected void AddDelegate(Delegate d)
        {
            if (d != null) listeners.Add(d);
        }

        protected void RemoveDelegate(Delegate d)
        {
            int i = listeners.IndexOf(d);
            if (i >= 0) listeners.RemoveAt(i);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public int GetPersistentEventCount()
        {
            return 0;
        }

        // A copy, so that a listener may add or remove listeners while the event runs.
        protected Delegate[] Snapshot()
        {
            return listeners.ToArray();
        }
    }
}
