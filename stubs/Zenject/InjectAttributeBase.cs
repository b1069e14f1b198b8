// Stand-in for Zenject's InjectAttributeBase: any attribute derived from it marks a member for injection.
using System;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field)]
    public abstract class InjectAttributeBase : Attribute
    {
        public object Id { get; set; }
        public bool Optional { get; set; }
    }
}
