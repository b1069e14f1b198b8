// Stand-in for Zenject's NameTransformScopeConditionCopyNonLazyBinder: name and parent of new GameObjects.
using UnityEngine;

namespace Zenject
{
    public class NameTransformScopeConditionCopyNonLazyBinder : ScopeConditionCopyNonLazyBinder
    {
        internal NameTransformScopeConditionCopyNonLazyBinder(DiContainer container, BindInfo info) : base(container, info)
        {
        }

        public NameTransformScopeConditionCopyNonLazyBinder WithGameObjectName(string gameObjectName)
        {
            Info.GameObjectName = gameObjectName;
            return this;
        }

        public NameTransformScopeConditionCopyNonLazyBinder UnderTransform(Transform parent)
        {
            Info.ParentTransform = parent;
            return this;
        }
    }
}
