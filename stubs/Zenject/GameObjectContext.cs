// Stand-in for Zenject's GameObjectContext: a context on one GameObject whose container is a child of the container
// that injects it; it installs its installers and injects the objects under its GameObject.
using System.Collections.Generic;
using UnityEngine;

namespace Zenject
{
    public class GameObjectContext : Context
    {
        DiContainer container;

        public override DiContainer Container
        {
            get { return container; }
        }

        [Inject]
        public void Construct(DiContainer parentContainer)
        {
            Install(parentContainer, new List<object>());
        }

        /// <summary>Installs once, with a sub-container of the given one; the arguments go to the MonoInstallers' injection.</summary>
        internal void Install(DiContainer parentContainer, List<object> installerArgs)
        {
            if (container != null)
                return;
            container = parentContainer.CreateSubContainer();
            container.Bind<Context>().FromInstance(this);
            container.Bind<GameObjectContext>().FromInstance(this);
            var roots = new List<GameObject>();
            for (int i = 0; i < transform.childCount; i++)
                roots.Add(transform.GetChild(i).gameObject);
            QueueBehaviours(container, roots);
            foreach (var behaviour in GetComponents<MonoBehaviour>())
                if (behaviour != this && !(behaviour is MonoInstaller) && !(behaviour is ContextKernel))
                    container.QueueForInject(behaviour);
            InstallInstallers(container, installerArgs);
            FinishInstall(container);
        }
    }
}
