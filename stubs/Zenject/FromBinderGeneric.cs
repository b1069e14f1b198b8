// Stand-in for Zenject's FromBinderGeneric<TContract>: the From… choices of a binding of a known type.
using System;

namespace Zenject
{
    public class FromBinderGeneric<TContract> : FromBinder
    {
        internal FromBinderGeneric(DiContainer container, BindInfo info) : base(container, info)
        {
        }

        public ScopeConditionCopyNonLazyBinder FromMethod(Func<InjectContext, TContract> method)
        {
            return FromMethodBase(context => method(context));
        }

        public ScopeConditionCopyNonLazyBinder FromMethod(Func<TContract> method)
        {
            return FromMethodBase(context => method());
        }

        public ScopeConditionCopyNonLazyBinder FromInstance(TContract instance)
        {
            return base.FromInstance(instance);
        }
    }
}
