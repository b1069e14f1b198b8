// Stand-in for UnityEngine.Behaviour (the Unity engine's component that can be enabled and disabled).
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                OnEnabledFlagChanged();
            }
        }

        internal virtual void OnEnabledFlagChanged() { }

        public bool isActiveAndEnabled
        {
            get { return isEnabled && !ReferenceEquals(owner, null) && owner.activeInHierarchy; }
        }
    }
}
