// Stand-in for Zenject's ConcreteIdBinderNonGeneric: what Bind(Type…) returns (WithId, To…, From…).
using System;

namespace Zenject
{
    public class ConcreteIdBinderNonGeneric : FromBinderNonGeneric
    {
        internal ConcreteIdBinderNonGeneric(DiContainer container, BindInfo info) : base(container, info)
        {
        }

        public ConcreteIdBinderNonGeneric WithId(object identifier)
        {
            Info.Identifier = identifier;
            return this;
        }

        public FromBinderNonGeneric ToSelf()
        {
            return this;
        }

        public FromBinderNonGeneric To<TConcrete>()
        {
            return To(typeof(TConcrete));
        }

        public FromBinderNonGeneric To(params Type[] concreteTypes)
        {
            // Nothing checks that the types derive from the contract types here, while Zenject
            // asserts it.
            Info.ToTypes.Clear();
            Info.ToTypes.AddRange(concreteTypes);
            return this;
        }
    }
}
