// Stand-in for UniRx.Triggers.ObservablePointerDownTrigger: the event data of each OnPointerDown the event system sends
// to its GameObject.
using UnityEngine.EventSystems;

namespace UniRx.Triggers
{
    public class ObservablePointerDownTrigger : ObservableTriggerBase, IPointerDownHandler
    {
        private Subject<PointerEventData> subject;

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            if (subject != null) subject.OnNext(eventData);
        }

        public IObservable<PointerEventData> OnPointerDownAsObservable()
        {
            return subject ?? (subject = new Subject<PointerEventData>());
        }

        protected override void RaiseOnCompletedOnDestroy()
        {
            if (subject != null) subject.OnCompleted();
        }
    }
}
