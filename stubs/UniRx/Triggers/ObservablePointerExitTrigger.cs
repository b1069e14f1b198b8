// Stand-in for UniRx.Triggers.ObservablePointerExitTrigger: the event data of each OnPointerExit the event system sends
// to its GameObject.
using UnityEngine.EventSystems;

namespace UniRx.Triggers
{
    public class ObservablePointerExitTrigger : ObservableTriggerBase, IPointerExitHandler
    {
        private Subject<PointerEventData> subject;

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            if (subject != null) subject.OnNext(eventData);
        }

        public IObservable<PointerEventData> OnPointerExitAsObservable()
        {
            return subject ?? (subject = new Subject<PointerEventData>());
        }

        protected override void RaiseOnCompletedOnDestroy()
        {
            if (subject != null) subject.OnCompleted();
        }
    }
}
