// Stand-in for Zenject's MonoInstaller: an installer component; a Context injects it, then calls InstallBindings.
using UnityEngine;

namespace Zenject
{
    public class MonoInstaller : MonoBehaviour
    {
        [Inject]
        DiContainer container = null;

        protected DiContainer Container
        {
            get { return container; }
        }

        public virtual bool IsEnabled
        {
            get { return enabled; }
        }

        public virtual void InstallBindings()
        {
            throw new ZenjectException("InstallBindings is not written for " + GetType().Name + ".");
        }
    }
}
