// Stand-in for UniRx.Triggers.ObservableEnableTrigger: a Unit each time its GameObject is enabled or disabled.
namespace UniRx.Triggers
{
    public class ObservableEnableTrigger : ObservableTriggerBase
    {
        private Subject<Unit> onEnable;
        private Subject<Unit> onDisable;

        private void OnEnable()
        {
            if (onEnable != null) onEnable.OnNext(Unit.Default);
        }

        private void OnDisable()
        {
            if (onDisable != null) onDisable.OnNext(Unit.Default);
        }

        public IObservable<Unit> OnEnableAsObservable()
        {
            return onEnable ?? (onEnable = new Subject<Unit>());
        }

        public IObservable<Unit> OnDisableAsObservable()
        {
            return onDisable ?? (onDisable = new Subject<Unit>());
        }

        protected override void RaiseOnCompletedOnDestroy()
        {
            if (onEnable != null) onEnable.OnCompleted();
            if (onDisable != null) onDisable.OnCompleted();
        }
    }
}
