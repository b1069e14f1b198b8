// Stand-in for Zenject's ScriptableObjectInstaller: an installer asset; a Context injects it, then calls InstallBindings.
using UnityEngine;

namespace Zenject
{
    public class ScriptableObjectInstaller : ScriptableObject
    {
        [Inject]
        DiContainer container = null;

        protected DiContainer Container
        {
            get { return container; }
        }

        public virtual void InstallBindings()
        {
            throw new ZenjectException("InstallBindings is not written for " + GetType().Name + ".");
        }
    }
}
