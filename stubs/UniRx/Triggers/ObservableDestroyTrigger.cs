// Stand-in for UniRx.Triggers.ObservableDestroyTrigger: one Unit when its GameObject is destroyed (at once for an
// observer that comes later), and the disposables tied to the object by AddTo are disposed then.
using System;

namespace UniRx.Triggers
{
    public class ObservableDestroyTrigger : UnityEngine.MonoBehaviour
    {
        private bool calledDestroy;
        private Subject<Unit> onDestroy;
        private CompositeDisposable disposablesOnDestroy;

        public bool IsCalledOnDestroy { get { return calledDestroy; } }

        private void OnDestroy()
        {
            if (calledDestroy) return;
            calledDestroy = true;
            if (disposablesOnDestroy != null) disposablesOnDestroy.Dispose();
            if (onDestroy != null)
            {
                onDestroy.OnNext(Unit.Default);
                onDestroy.OnCompleted();
            }
        }

        public IObservable<Unit> OnDestroyAsObservable()
        {
            if (this == null || calledDestroy) return Observable.Return(Unit.Default);
            return onDestroy ?? (onDestroy = new Subject<Unit>());
        }

        public void AddDisposableOnDestroy(IDisposable disposable)
        {
            if (calledDestroy)
            {
                disposable.Dispose();
                return;
            }
            if (disposablesOnDestroy == null) disposablesOnDestroy = new CompositeDisposable();
            disposablesOnDestroy.Add(disposable);
        }
    }
}
