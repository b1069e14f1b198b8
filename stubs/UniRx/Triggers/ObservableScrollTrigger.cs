// Stand-in for UniRx.Triggers.ObservableScrollTrigger: the event data of each OnScroll the event system sends
// to its GameObject.
using UnityEngine.EventSystems;

namespace UniRx.Triggers
{
    public class ObservableScrollTrigger : ObservableTriggerBase, IScrollHandler
    {
        private Subject<PointerEventData> subject;

        void IScrollHandler.OnScroll(PointerEventData eventData)
        {
            if (subject != null) subject.OnNext(eventData);
        }

        public IObservable<PointerEventData> OnScrollAsObservable()
        {
            return subject ?? (subject = new Subject<PointerEventData>());
        }

        protected override void RaiseOnCompletedOnDestroy()
        {
            if (subject != null) subject.OnCompleted();
        }
    }
}
