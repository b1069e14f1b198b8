// Stand-in for UniRx.Triggers.ObservableUpdateTrigger: a Unit on each Update of its GameObject.
namespace UniRx.Triggers
{
    public class ObservableUpdateTrigger : ObservableTriggerBase
    {
        private Subject<Unit> update;

        private void Update()
        {
            if (update != null) update.OnNext(Unit.Default);
        }

        public IObservable<Unit> UpdateAsObservable()
        {
            return update ?? (update = new Subject<Unit>());
        }

        protected override void RaiseOnCompletedOnDestroy()
        {
            if (update != null) update.OnCompleted();
        }
    }
}
