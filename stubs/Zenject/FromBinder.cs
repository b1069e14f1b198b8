// Stand-in for Zenject's FromBinder: how a binding makes its object (new, an instance, a method, another binding,
// a component on a new or given GameObject, a component in a new prefab clone, one found in the scene).
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    public class FromBinder : ScopeConditionCopyNonLazyBinder
    {
        internal FromBinder(DiContainer container, BindInfo info) : base(container, info)
        {
        }

        internal void SetCreator(BindCreator creator, bool createsNew)
        {
            Info.Creator = creator;
            Info.CreatesNew = createsNew;
            Info.HasInstance = false;
        }

        public ScopeConditionCopyNonLazyBinder FromNew()
        {
            SetCreator(null, true);
            return this;
        }

        /// <summary>
        /// Unlike Zenject, which asserts at bind time that the instance derives from the contract
        /// types, this stub stores any object without a check.
        /// </summary>
        public ScopeConditionCopyNonLazyBinder FromInstance(object instance)
        {
            Info.HasInstance = true;
            Info.Instance = instance;
            Info.Creator = null;
            Info.CreatesNew = false;
            return this;
        }

        internal ScopeConditionCopyNonLazyBinder FromMethodBase(Func<InjectContext, object> method)
        {
            SetCreator((container, concrete, context, args, store) =>
            {
                var obj = method(context);
                store(obj);
                return obj;
            }, false);
            return this;
        }

        /// <summary>Asks the container for the concrete type (or the contract) again, e.g. Bind&lt;A&gt;().To&lt;B&gt;().FromResolve().</summary>
        public ScopeConditionCopyNonLazyBinder FromResolve()
        {
            return FromResolve(null);
        }

        public ScopeConditionCopyNonLazyBinder FromResolve(object identifier)
        {
            SetCreator((container, concrete, context, args, store) =>
            {
                var obj = container.Resolve(new InjectContext(container, concrete, identifier, context.Optional)
                {
                    ObjectType = context.ObjectType,
                    ObjectInstance = context.ObjectInstance,
                });
                store(obj);
                return obj;
            }, false);
            return this;
        }

        public NameTransformScopeConditionCopyNonLazyBinder FromNewComponentOnNewGameObject()
        {
            SetCreator((container, concrete, context, args, store) =>
                container.NewComponentOnNewGameObject(concrete, Info.GameObjectName, Info.ParentTransform, args, store), true);
            return new NameTransformScopeConditionCopyNonLazyBinder(Container, Info);
        }

        public ScopeConditionCopyNonLazyBinder FromNewComponentOn(GameObject gameObject)
        {
            return FromNewComponentOn(context => gameObject);
        }

        public ScopeConditionCopyNonLazyBinder FromNewComponentOn(Func<InjectContext, GameObject> gameObjectGetter)
        {
            SetCreator((container, concrete, context, args, store) =>
            {
                var component = gameObjectGetter(context).AddComponent(concrete);
                store(component);
                container.InjectExplicit(component, concrete, args, null);
                return component;
            }, true);
            return this;
        }

        /// <summary>Clones the prefab (injecting the clone) and hands on the component of the concrete type in it.</summary>
        public NameTransformScopeConditionCopyNonLazyBinder FromComponentInNewPrefab(Object prefab)
        {
            SetCreator((container, concrete, context, args, store) =>
                container.InstantiatePrefabForComponent(concrete, prefab, Info.ParentTransform, args, store), false);
            return new NameTransformScopeConditionCopyNonLazyBinder(Container, Info);
        }

        public NameTransformScopeConditionCopyNonLazyBinder FromComponentInNewPrefabResource(string resourcePath)
        {
            SetCreator((container, concrete, context, args, store) =>
                container.InstantiatePrefabForComponent(concrete, Resources.Load<GameObject>(resourcePath), Info.ParentTransform, args, store), false);
            return new NameTransformScopeConditionCopyNonLazyBinder(Container, Info);
        }

        /// <summary>The first live component of the concrete type found among the scene's objects.</summary>
        public ScopeConditionCopyNonLazyBinder FromComponentInHierarchy()
        {
            SetCreator((container, concrete, context, args, store) =>
            {
                var found = Object.FindObjectOfType(concrete);
                if (found == null && !context.Optional)
                    throw new ZenjectException("Could not find a component of type '" + concrete.FullName + "' in the scene.");
                store(found);
                return found;
            }, false);
            return this;
        }
    }
}
