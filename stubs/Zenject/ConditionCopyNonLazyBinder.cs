// Stand-in for Zenject's ConditionCopyNonLazyBinder: the end of a binding chain (conditions, NonLazy, arguments).
using System;
using System.Linq;

namespace Zenject
{
    public class ConditionCopyNonLazyBinder
    {
        internal readonly DiContainer Container;
        internal readonly BindInfo Info;

        internal ConditionCopyNonLazyBinder(DiContainer container, BindInfo info)
        {
            Container = container;
            Info = info;
        }

        public ConditionCopyNonLazyBinder When(Func<InjectContext, bool> condition)
        {
            Info.Condition = condition;
            return this;
        }

        /// <summary>Only objects of the given types (or types derived from them) receive this binding.</summary>
        public ConditionCopyNonLazyBinder WhenInjectedInto<T>()
        {
            return WhenInjectedInto(typeof(T));
        }

        public ConditionCopyNonLazyBinder WhenInjectedInto(params Type[] targets)
        {
            return When(context => context.ObjectType != null && targets.Any(t => t.IsAssignableFrom(context.ObjectType)));
        }

        /// <summary>The object is made when the context is installed, even if nothing asks for it.</summary>
        public ConditionCopyNonLazyBinder NonLazy()
        {
            Info.NonLazy = true;
            return this;
        }

        public ConditionCopyNonLazyBinder Lazy()
        {
            Info.NonLazy = false;
            return this;
        }

        /// <summary>Values handed to the constructor and [Inject] members ahead of the container, matched by type.</summary>
        public ConditionCopyNonLazyBinder WithArguments(params object[] arguments)
        {
            Info.Arguments.AddRange(arguments);
            return this;
        }
    }
}
