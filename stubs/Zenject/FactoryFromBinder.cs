// Stand-in for Zenject's FactoryFromBinder<TContract>: how a factory or pool makes each of its objects.
namespace Zenject
{
    public class FactoryFromBinder<TContract> : FromBinderGeneric<TContract>
    {
        internal FactoryFromBinder(DiContainer container, BindInfo itemInfo) : base(container, itemInfo)
        {
        }

        public FactorySubContainerBinder<TContract> FromSubContainerResolve()
        {
            return new FactorySubContainerBinder<TContract>(Container, Info);
        }
    }
}
