// Stand-in for Zenject's ScopeConditionCopyNonLazyBinder: AsSingle / AsCached / AsTransient.
namespace Zenject
{
    public class ScopeConditionCopyNonLazyBinder : ConditionCopyNonLazyBinder
    {
        internal ScopeConditionCopyNonLazyBinder(DiContainer container, BindInfo info) : base(container, info)
        {
        }

        /// <summary>One object for the container: bindings that make the same concrete type with "new" share it.</summary>
        public ConditionCopyNonLazyBinder AsSingle()
        {
            Info.Scope = BindScope.Single;
            return this;
        }

        /// <summary>One object for this binding.</summary>
        public ConditionCopyNonLazyBinder AsCached()
        {
            Info.Scope = BindScope.Cached;
            return this;
        }

        /// <summary>A new object for each request.</summary>
        public ConditionCopyNonLazyBinder AsTransient()
        {
            Info.Scope = BindScope.Transient;
            return this;
        }
    }
}
