// Stand-in for Zenject's PlaceholderFactoryBase: a factory class the game declares, given its way of making
// objects by Container.BindFactory (the binding's From… choice, run in the binding's container).
using System.Collections.Generic;

namespace Zenject
{
    public abstract class PlaceholderFactoryBase<TValue> : IPlaceholderFactory
    {
        DiContainer container;
        BindInfo item;

        void IPlaceholderFactory.Attach(DiContainer bindingContainer, BindInfo itemBinding)
        {
            container = bindingContainer;
            item = itemBinding;
        }

        protected TValue CreateInternal(List<object> args)
        {
            if (container == null)
                throw new ZenjectException("Factory '" + GetType().FullName + "' was not made by a container with BindFactory.");
            return (TValue)container.CreateFromItemBinding(item, typeof(TValue), null, args);
        }
    }
}
