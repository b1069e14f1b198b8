// Stand-in for Zenject's FactorySubContainerBinder<TContract>: each object comes out of a new sub-container.
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    public class FactorySubContainerBinder<TContract>
    {
        readonly DiContainer container;
        readonly BindInfo info;

        internal FactorySubContainerBinder(DiContainer container, BindInfo info)
        {
            this.container = container;
            this.info = info;
        }

        /// <summary>Each Create clones the prefab with a GameObjectContext whose installer is the prefab's TInstaller
        /// (added when the prefab lacks it); the factory's arguments go to that installer's injection; the object is
        /// then resolved from the new context's container.</summary>
        public NameTransformScopeConditionCopyNonLazyBinder ByNewPrefab<TInstaller>(Object prefab) where TInstaller : MonoInstaller
        {
            info.Creator = (parentContainer, concrete, context, args, store) =>
            {
                var clone = parentContainer.CloneUnderHolder(prefab, info.GameObjectName);
                var gameObjectContext = clone.ComponentAsIs<GameObjectContext>() ?? clone.AddComponent<GameObjectContext>();
                var installer = clone.ComponentAsIs<TInstaller>() ?? clone.AddComponent<TInstaller>();
                gameObjectContext.AddMonoInstaller(installer);
                gameObjectContext.Install(parentContainer, args);
                DiContainer.ReleaseFromHolder(clone, info.ParentTransform);
                var obj = gameObjectContext.Container.Resolve(concrete);
                store(obj);
                return obj;
            };
            info.CreatesNew = false;
            info.HasInstance = false;
            return new NameTransformScopeConditionCopyNonLazyBinder(container, info);
        }
    }
}
