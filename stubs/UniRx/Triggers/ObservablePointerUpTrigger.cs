// Stand-in for UniRx.Triggers.ObservablePointerUpTrigger: the event data of each OnPointerUp the event system sends
// to its GameObject.
using UnityEngine.EventSystems;

namespace UniRx.Triggers
{
    public class ObservablePointerUpTrigger : ObservableTriggerBase, IPointerUpHandler
    {
        private Subject<PointerEventData> subject;

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            if (subject != null) subject.OnNext(eventData);
        }

        public IObservable<PointerEventData> OnPointerUpAsObservable()
        {
            return subject ?? (subject = new Subject<PointerEventData>());
        }

        protected override void RaiseOnCompletedOnDestroy()
        {
            if (subject != null) subject.OnCompleted();
        }
    }
}
