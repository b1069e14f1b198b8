// Stand-in for Zenject's ProjectContext: the one context above every scene; its container is the parent of each
// SceneContext's. Give it its installers (Installers / NormalInstallerTypes …) and call EnsureIsInitialized; a
// SceneContext's Run does that too (with none given, the project context is empty).
using UnityEngine;

namespace Zenject
{
    public class ProjectContext : Context
    {
        static ProjectContext instance;
        DiContainer container;

        public static bool HasInstance
        {
            get { return instance != null; }
        }

        public static ProjectContext Instance
        {
            get
            {
                if (instance == null)
                    new GameObject("ProjectContext").AddComponent<ProjectContext>();
                return instance;
            }
        }

        public override DiContainer Container
        {
            get { return container; }
        }

        void Awake()
        {
            if (instance == null)
                instance = this;
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>Installs the project context once: its installers, the objects under it, NonLazy bindings, kernel.</summary>
        public void EnsureIsInitialized()
        {
            if (instance == null)
                instance = this;
            if (container != null)
                return;
            container = new DiContainer();
            container.Bind<Context>().FromInstance(this);
            container.Bind<ProjectContext>().FromInstance(this);
            container.Bind<ZenjectSceneLoader>().AsSingle();
            QueueBehaviours(container, new[] { gameObject });
            InstallInstallers(container, null);
            FinishInstall(container);
        }

        void OnDestroy()
        {
            if (instance == this)
                instance = null;
        }
    }
}
