// Stand-in for UniRx.DisposableExtensions: AddTo puts a disposable in a collection, or ties it to an engine object
// (disposed when the GameObject is destroyed).
using System;
using System.Collections.Generic;
using UniRx.Triggers;
using UnityEngine;

namespace UniRx
{
    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, ICollection<IDisposable> container) where T : IDisposable
        {
            if (disposable == null) throw new ArgumentNullException("disposable");
            if (container == null) throw new ArgumentNullException("container");
            container.Add(disposable);
            return disposable;
        }

        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (disposable == null) throw new ArgumentNullException("disposable");
            if (gameObject == null)
            {
                // already destroyed: nothing will outlive it
                disposable.Dispose();
                return disposable;
            }
            var trigger = gameObject.ComponentAsIs<ObservableDestroyTrigger>();
            if (trigger == null) trigger = gameObject.AddComponent<ObservableDestroyTrigger>();
            // For a GameObject that is inactive in the hierarchy, UniRx also starts a watch, since
            // OnDestroy may never be raised for it; this stub relies on the trigger only.
            trigger.AddDisposableOnDestroy(disposable);
            return disposable;
        }

        public static T AddTo<T>(this T disposable, Component gameObjectComponent) where T : IDisposable
        {
            if (gameObjectComponent == null)
            {
                if (disposable != null) disposable.Dispose();
                return disposable;
            }
            return disposable.AddTo(gameObjectComponent.gameObject);
        }
    }
}
