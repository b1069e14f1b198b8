// Stand-in for Zenject's Context: a component owning a container, with installers run into it (plain installers,
// installer types, ScriptableObject installers, then MonoInstallers), the objects under it injected, and a kernel
// that runs IInitializable/ITickable/ILateTickable/IFixedTickable/IDisposable through the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenject
{
    public abstract class Context : MonoBehaviour
    {
        readonly List<InstallerBase> normalInstallers = new List<InstallerBase>();
        readonly List<Type> normalInstallerTypes = new List<Type>();
        readonly List<ScriptableObjectInstaller> scriptableObjectInstallers = new List<ScriptableObjectInstaller>();
        readonly List<MonoInstaller> monoInstallers = new List<MonoInstaller>();
        ContextKernel kernel;

        public abstract DiContainer Container { get; }

        /// <summary>The MonoInstallers (components) run into this context, in order.</summary>
        public IEnumerable<MonoInstaller> Installers
        {
            get { return monoInstallers; }
            set { monoInstallers.Clear(); monoInstallers.AddRange(value); }
        }

        public IEnumerable<ScriptableObjectInstaller> ScriptableObjectInstallers
        {
            get { return scriptableObjectInstallers; }
            set { scriptableObjectInstallers.Clear(); scriptableObjectInstallers.AddRange(value); }
        }

        public IEnumerable<InstallerBase> NormalInstallers
        {
            get { return normalInstallers; }
            set { normalInstallers.Clear(); normalInstallers.AddRange(value); }
        }

        /// <summary>Plain installer classes (InstallerBase), made by the container when the context installs.</summary>
        public IEnumerable<Type> NormalInstallerTypes
        {
            get { return normalInstallerTypes; }
            set { normalInstallerTypes.Clear(); normalInstallerTypes.AddRange(value); }
        }

        public void AddNormalInstaller(InstallerBase installer)
        {
            normalInstallers.Add(installer);
        }

        public void AddNormalInstallerType(Type installerType)
        {
            normalInstallerTypes.Add(installerType);
        }

        public void AddMonoInstaller(MonoInstaller installer)
        {
            if (!monoInstallers.Contains(installer))
                monoInstallers.Add(installer);
        }

        /// <summary>Every installer is injected first, then each one's InstallBindings runs.</summary>
        protected void InstallInstallers(DiContainer container, List<object> monoInstallerArgs)
        {
            var plain = normalInstallers.Concat(normalInstallerTypes.Select(t => (InstallerBase)container.Instantiate(t))).ToList();
            foreach (var installer in normalInstallers)
                container.Inject(installer);
            foreach (var installer in scriptableObjectInstallers)
                container.Inject(installer);
            foreach (var installer in monoInstallers)
                container.Inject(installer, monoInstallerArgs);
            foreach (var installer in plain)
                if (installer.IsEnabled)
                    installer.InstallBindings();
            foreach (var installer in scriptableObjectInstallers)
                installer.InstallBindings();
            foreach (var installer in monoInstallers)
                if (installer.IsEnabled)
                    installer.InstallBindings();
        }

        /// <summary>Queues the MonoBehaviours under the given objects for injection (not contexts, kernels or installers).</summary>
        protected void QueueBehaviours(DiContainer container, IEnumerable<GameObject> roots)
        {
            foreach (var root in roots)
                foreach (var behaviour in DiContainer.InjectableBehaviours(root))
                    if (behaviour != this && !(behaviour is MonoInstaller) && !(behaviour is SceneContext) && !(behaviour is ProjectContext))
                        container.QueueForInject(behaviour);
        }

        /// <summary>Makes the NonLazy bindings, injects what was queued, and starts the kernel on a hidden child object.</summary>
        protected void FinishInstall(DiContainer container)
        {
            container.ResolveRoots();
            var kernelObject = new GameObject("Kernel");
            kernelObject.hideFlags = HideFlags.HideInHierarchy;
            kernelObject.transform.SetParent(transform, false);
            kernel = kernelObject.AddComponent<ContextKernel>();
            kernel.Setup(container);
        }
    }
}
