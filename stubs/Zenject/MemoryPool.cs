// Stand-in for Zenject's MemoryPool<TValue>: keeps made items for reuse (Spawn/Despawn), items made by the
// BindMemoryPool binding; subclasses hook OnCreated/OnSpawned/OnDespawned/OnDestroyed.
using System;
using System.Collections.Generic;

namespace Zenject
{
    public class MemoryPool<TValue>
    {
        readonly Stack<TValue> inactive = new Stack<TValue>();
        readonly List<TValue> active = new List<TValue>();
        Func<TValue> make;
        MemoryPoolSettings settings = new MemoryPoolSettings();

        internal void Setup(Func<TValue> itemMaker, MemoryPoolSettings poolSettings)
        {
            make = itemMaker;
            settings = poolSettings;
            ExpandBy(settings.InitialSize);
        }

        public int NumActive
        {
            get { return active.Count; }
        }

        public int NumInactive
        {
            get { return inactive.Count; }
        }

        public int NumTotal
        {
            get { return active.Count + inactive.Count; }
        }

        public IEnumerable<TValue> InactiveItems
        {
            get { return inactive; }
        }

        public TValue Spawn()
        {
            if (inactive.Count == 0)
                ExpandBy(settings.ExpandByDoubling ? Math.Max(1, NumTotal) : 1);
            var item = inactive.Pop();
            active.Add(item);
            OnSpawned(item);
            return item;
        }

        public void Despawn(TValue item)
        {
            if (!active.Remove(item))
                throw new ZenjectException("Tried to return an item to pool " + GetType().Name + " that was not taken from it.");
            OnDespawned(item);
            if (inactive.Count >= settings.MaxSize)
                OnDestroyed(item);
            else
                inactive.Push(item);
        }

        public void ExpandBy(int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (make == null)
                    throw new ZenjectException("Pool " + GetType().Name + " was not made by a container with BindMemoryPool.");
                var item = make();
                OnCreated(item);
                inactive.Push(item);
            }
        }

        /// <summary>Drops every inactive item.</summary>
        public void Clear()
        {
            while (inactive.Count > 0)
                OnDestroyed(inactive.Pop());
        }

        protected virtual void OnCreated(TValue item)
        {
        }

        protected virtual void OnSpawned(TValue item)
        {
        }

        protected virtual void OnDespawned(TValue item)
        {
        }

        protected virtual void OnDestroyed(TValue item)
        {
        }
    }
}
