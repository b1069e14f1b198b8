// Stand-in for UniRx.Triggers.ObservablePointerClickTrigger: the event data of each OnPointerClick the event system sends
// to its GameObject.
using UnityEngine.EventSystems;

namespace UniRx.Triggers
{
    public class ObservablePointerClickTrigger : ObservableTriggerBase, IPointerClickHandler
    {
        private Subject<PointerEventData> subject;

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            if (subject != null) subject.OnNext(eventData);
        }

        public IObservable<PointerEventData> OnPointerClickAsObservable()
        {
            return subject ?? (subject = new Subject<PointerEventData>());
        }

        protected override void RaiseOnCompletedOnDestroy()
        {
            if (subject != null) subject.OnCompleted();
        }
    }
}
