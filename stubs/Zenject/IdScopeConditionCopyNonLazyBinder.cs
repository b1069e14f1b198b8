// Stand-in for Zenject's IdScopeConditionCopyNonLazyBinder: adds WithId to the scope binder.
namespace Zenject
{
    public class IdScopeConditionCopyNonLazyBinder : ScopeConditionCopyNonLazyBinder
    {
        internal IdScopeConditionCopyNonLazyBinder(DiContainer container, BindInfo info) : base(container, info)
        {
        }

        /// <summary>Only requests with this id ([Inject(Id = …)], ResolveId) get this binding.</summary>
        public ScopeConditionCopyNonLazyBinder WithId(object identifier)
        {
            Info.Identifier = identifier;
            return this;
        }
    }
}
