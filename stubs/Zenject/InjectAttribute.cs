// Stand-in for Zenject's [Inject]: constructors, fields, properties and methods filled by the container.
using System;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field)]
    public class InjectAttribute : InjectAttributeBase
    {
    }
}
