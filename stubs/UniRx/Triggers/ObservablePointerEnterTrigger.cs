// Stand-in for UniRx.Triggers.ObservablePointerEnterTrigger: the event data of each OnPointerEnter the event system sends
// to its GameObject.
using UnityEngine.EventSystems;

namespace UniRx.Triggers
{
    public class ObservablePointerEnterTrigger : ObservableTriggerBase, IPointerEnterHandler
    {
        private Subject<PointerEventData> subject;

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            if (subject != null) subject.OnNext(eventData);
        }

        public IObservable<PointerEventData> OnPointerEnterAsObservable()
        {
            return subject ?? (subject = new Subject<PointerEventData>());
        }

        protected override void RaiseOnCompletedOnDestroy()
        {
            if (subject != null) subject.OnCompleted();
        }
    }
}
