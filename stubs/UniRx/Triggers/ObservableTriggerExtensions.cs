// Stand-in for UniRx.Triggers.ObservableTriggerExtensions: the XxxAsObservable() extensions on components and
// GameObjects; each gets (or adds) the trigger component on the GameObject. A destroyed object gives a completed
// stream (or, for OnDestroy, one Unit).
using UnityEngine;

namespace UniRx.Triggers
{
    public static partial class ObservableTriggerExtensions
    {
        private static T GetOrAddComponent<T>(GameObject gameObject) where T : Component
        {
            var component = gameObject.ComponentAsIs<T>();
            if (component == null) component = gameObject.AddComponent<T>();
            return component;
        }

        public static IObservable<Unit> UpdateAsObservable(this Component component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<Unit>();
            return GetOrAddComponent<ObservableUpdateTrigger>(component.gameObject).UpdateAsObservable();
        }

        public static IObservable<Unit> OnEnableAsObservable(this Component component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<Unit>();
            return GetOrAddComponent<ObservableEnableTrigger>(component.gameObject).OnEnableAsObservable();
        }

        public static IObservable<Unit> OnDisableAsObservable(this Component component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<Unit>();
            return GetOrAddComponent<ObservableEnableTrigger>(component.gameObject).OnDisableAsObservable();
        }

        public static IObservable<Unit> OnDestroyAsObservable(this Component component)
        {
            if (component == null || component.gameObject == null) return Observable.Return(Unit.Default);
            return component.gameObject.OnDestroyAsObservable();
        }

        public static IObservable<Unit> OnDestroyAsObservable(this GameObject gameObject)
        {
            if (gameObject == null) return Observable.Return(Unit.Default);
            return GetOrAddComponent<ObservableDestroyTrigger>(gameObject).OnDestroyAsObservable();
        }
    }
}
