// Stand-in for Zenject's SceneContext: the context of a scene, a child of the ProjectContext. Give it installers
// (Installers for MonoInstaller components, NormalInstallerTypes for Installer<T> classes) and call Run: it installs
// them, injects the MonoBehaviours of its own scene's root objects, makes the NonLazy bindings and starts its
// kernel (IInitializable at the next frame's Start, then ITickable each frame). Destroying it disposes the scene's
// IDisposables. Its container's parent is the ProjectContext's, or, with ParentContractNames, the container of the
// installed SceneContext (of another loaded scene) whose ContractNames hold one of them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenject
{
    public class SceneContext : Context
    {
        DiContainer container;
        readonly List<string> contractNames = new List<string>();
        readonly List<string> parentContractNames = new List<string>();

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

        public IEnumerable<string> ContractNames
        {
            get { return contractNames; }
            set { contractNames.Clear(); contractNames.AddRange(value); }
        }

        public IEnumerable<string> ParentContractNames
        {
            get { return parentContractNames; }
            set { parentContractNames.Clear(); parentContractNames.AddRange(value); }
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
            container = new DiContainer(parentContractNames.Count == 0 ? project.Container : ParentContainer());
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

        DiContainer ParentContainer()
        {
            foreach (GameObject go in EngineLoop.AllGameObjects())
            {
                if (go.isDestroyed) continue;
                var other = go.ComponentAsIs<SceneContext>();
                if (other != null && other != this && other.HasInstalled && other.contractNames.Any(parentContractNames.Contains))
                    return other.Container;
            }
            throw new ZenjectException("SceneContext '" + name + "' found no SceneContext with the parent contract names " + string.Join(", ", parentContractNames.ToArray()));
        }

        /// <summary>The root GameObjects of the context's scene, active or not (not those kept with DontDestroyOnLoad, not prefabs).</summary>
        IEnumerable<GameObject> SceneRootObjects()
        {
            return EngineLoop.AllGameObjects().Where(g => !g.isDestroyed && !g.notInScene && !g.dontDestroyOnLoad && ReferenceEquals(g.transform.parent, null) && g.sceneName == gameObject.sceneName);
        }

        public void Resolve()
        {
            FinishInstall(container);
        }
    }
}
