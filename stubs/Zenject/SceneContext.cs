// Stand-in for Zenject's SceneContext: the context of a scene, a child of the ProjectContext. Give it installers
// (Installers for MonoInstaller components, NormalInstallerTypes for Installer<T> classes) and call Run: it installs
// them, injects the MonoBehaviours of the active scene's root objects, makes the NonLazy bindings and starts its
// kernel (IInitializable at the next frame's Start, then ITickable each frame). Destroying it disposes the scene's
// IDisposables.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenject
{
    public class SceneContext : Context
    {
        DiContainer container;

        /// <summary>Bindings for the next scene context to run (set by ZenjectSceneLoader), used once.</summary>
        public static Action<DiContainer> ExtraBindingsInstallMethod;

        public override DiContainer Container
        {
            get { return container; }
        }

        public bool HasInstalled
        {
            get { return container != null; }
        }

        public void Run()
        {
            Install();
            Resolve();
        }

        public void Install()
        {
            if (container != null)
                throw new ZenjectException("SceneContext '" + name + "' was already installed.");
            var project = ProjectContext.Instance;
            project.EnsureIsInitialized();
            container = new DiContainer(project.Container);
            container.Bind<Context>().FromInstance(this);
            container.Bind<SceneContext>().FromInstance(this);
            container.Bind<ZenjectSceneLoader>().AsSingle();
            QueueBehaviours(container, SceneRootObjects());
            var extraBindings = ExtraBindingsInstallMethod;
            ExtraBindingsInstallMethod = null;
            if (extraBindings != null)
                extraBindings(container);
            InstallInstallers(container, null);
        }

        /// <summary>The root GameObjects of the scene, active or not (not those kept with DontDestroyOnLoad, not prefabs).</summary>
        static IEnumerable<GameObject> SceneRootObjects()
        {
            return EngineLoop.AllGameObjects().Where(g => !g.isDestroyed && !g.notInScene && !g.dontDestroyOnLoad && ReferenceEquals(g.transform.parent, null));
        }

        public void Resolve()
        {
            FinishInstall(container);
        }
    }
}
