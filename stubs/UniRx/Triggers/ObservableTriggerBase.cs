// Stand-in for UniRx.Triggers.ObservableTriggerBase: the base of the trigger components that UniRx adds to a
// GameObject on demand to turn its engine messages into observables.
using UnityEngine;

namespace UniRx.Triggers
{
    public abstract class ObservableTriggerBase : MonoBehaviour
    {
        // The trigger's streams complete when the object goes.
        protected abstract void RaiseOnCompletedOnDestroy();

        private void OnDestroy()
        {
            RaiseOnCompletedOnDestroy();
        }
    }
}
