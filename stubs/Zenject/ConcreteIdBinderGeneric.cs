// Stand-in for Zenject's ConcreteIdBinderGeneric<TContract>: what Bind<T>() returns (WithId, To…, From…).
using System;

namespace Zenject
{
    public class ConcreteIdBinderGeneric<TContract> : FromBinderGeneric<TContract>
    {
        internal ConcreteIdBinderGeneric(DiContainer container, BindInfo info) : base(container, info)
        {
        }

        public ConcreteIdBinderGeneric<TContract> WithId(object identifier)
        {
            Info.Identifier = identifier;
            return this;
        }

        public FromBinderGeneric<TContract> ToSelf()
        {
            return this;
        }

        public FromBinderGeneric<TConcrete> To<TConcrete>() where TConcrete : TContract
        {
            Info.ToTypes.Clear();
            Info.ToTypes.Add(typeof(TConcrete));
            return new FromBinderGeneric<TConcrete>(Container, Info);
        }

        public FromBinderNonGeneric To(params Type[] concreteTypes)
        {
            // Nothing checks that each type derives from TContract here, while Zenject's binder
            // asserts it.
            Info.ToTypes.Clear();
            Info.ToTypes.AddRange(concreteTypes);
            return new FromBinderNonGeneric(Container, Info);
        }
    }
}
