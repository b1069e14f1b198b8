// Stand-in for Zenject's MonoKernel (with its Initializable/Tickable/Disposable managers): a MonoBehaviour on a
// hidden GameObject of a context that calls the context's IInitializable.Initialize at Start, ITickable.Tick in
// Update, ILateTickable.LateTick in LateUpdate, IFixedTickable.FixedTick in FixedUpdate and IDisposable.Dispose
// when it is destroyed or the application quits (then the newest context first, the ProjectContext last) — each for
// the objects bound to that interface in the context's own container.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenject
{
    public class ContextKernel : MonoBehaviour
    {
        static readonly List<ContextKernel> live = new List<ContextKernel>();
        List<IInitializable> initializables = new List<IInitializable>();
        List<ITickable> tickables = new List<ITickable>();
        List<ILateTickable> lateTickables = new List<ILateTickable>();
        List<IFixedTickable> fixedTickables = new List<IFixedTickable>();
        List<IDisposable> disposables = new List<IDisposable>();
        bool initialized;
        bool disposed;

        /// <summary>Makes every object bound to the lifecycle interfaces in the container (as Zenject does at start).</summary>
        internal void Setup(DiContainer container)
        {
            initializables = container.ResolveAllLocal<IInitializable>();
            tickables = container.ResolveAllLocal<ITickable>();
            lateTickables = container.ResolveAllLocal<ILateTickable>();
            fixedTickables = container.ResolveAllLocal<IFixedTickable>();
            disposables = container.ResolveAllLocal<IDisposable>();
            live.Add(this);
        }

        void Start()
        {
            if (initialized || disposed)
                return;
            initialized = true;
            foreach (var initializable in initializables)
            {
                try
                {
                    initializable.Initialize();
                }
                catch (Exception e)
                {
                    throw new ZenjectException("Error occurred while initializing IInitializable with type '" + initializable.GetType().FullName + "'", e);
                }
            }
        }

        void Update()
        {
            if (!initialized || disposed)
                return;
            foreach (var tickable in tickables.ToArray())
                tickable.Tick();
        }

        void LateUpdate()
        {
            if (!initialized || disposed)
                return;
            foreach (var tickable in lateTickables.ToArray())
                tickable.LateTick();
        }

        void FixedUpdate()
        {
            if (!initialized || disposed)
                return;
            foreach (var tickable in fixedTickables.ToArray())
                tickable.FixedTick();
        }

        void OnApplicationQuit()
        {
            var kernels = live.ToArray();
            for (int i = kernels.Length - 1; i >= 0; i--)
                kernels[i].DisposeAll();
        }

        void OnDestroy()
        {
            DisposeAll();
        }

        void DisposeAll()
        {
            live.Remove(this);
            if (disposed)
                return;
            disposed = true;
            foreach (var disposable in disposables)
            {
                try
                {
                    disposable.Dispose();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }
    }
}
