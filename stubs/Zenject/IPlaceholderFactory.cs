// Part of the Zenject stand-in: lets BindFactory hand a factory its binding.
namespace Zenject
{
    internal interface IPlaceholderFactory
    {
        void Attach(DiContainer bindingContainer, BindInfo itemBinding);
    }
}
