// Stand-in for Zenject's FromBinderNonGeneric: the From… choices of a binding given by Type.
using System;

namespace Zenject
{
    public class FromBinderNonGeneric : FromBinder
    {
        internal FromBinderNonGeneric(DiContainer container, BindInfo info) : base(container, info)
        {
        }

        public ScopeConditionCopyNonLazyBinder FromMethod<TConcrete>(Func<InjectContext, TConcrete> method)
        {
            return FromMethodBase(context => method(context));
        }
    }
}
