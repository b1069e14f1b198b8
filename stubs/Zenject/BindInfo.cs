// Part of the Zenject stand-in (Zenject's BindInfo): one binding of a container, filled in by the fluent binders.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenject
{
    public class BindInfo
    {
        internal readonly List<Type> ContractTypes = new List<Type>();
        /// <summary>Concrete types; empty means each contract type makes itself.</summary>
        internal readonly List<Type> ToTypes = new List<Type>();
        internal object Identifier;
        internal BindScope Scope = BindScope.Unset;
        internal bool NonLazy;
        internal Func<InjectContext, bool> Condition;
        internal readonly List<object> Arguments = new List<object>();

        internal bool HasInstance;
        internal object Instance;
        /// <summary>Null means "new": the constructor, or AddComponent on a new GameObject for components.</summary>
        internal BindCreator Creator;
        /// <summary>True while the object is made with "new"; AsSingle then shares one object per concrete type.</summary>
        internal bool CreatesNew = true;

        internal string GameObjectName;
        internal Transform ParentTransform;

        internal bool Matches(InjectContext context)
        {
            return ContractTypes.Contains(context.MemberType)
                && Equals(Identifier, context.Identifier)
                && (Condition == null || Condition(context));
        }

        internal Type ConcreteTypeFor(Type contractType)
        {
            if (ToTypes.Count == 0)
                return contractType;
            foreach (var t in ToTypes)
                if (contractType.IsAssignableFrom(t))
                    return t;
            return ToTypes[0];
        }

        public override string ToString()
        {
            return string.Join(", ", ContractTypes.ConvertAll(t => t.Name).ToArray());
        }
    }
}
