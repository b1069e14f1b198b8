// Stand-in for Zenject's InjectContext: describes one request to the container (what is wanted, for whom).
using System;

namespace Zenject
{
    public class InjectContext
    {
        public DiContainer Container { get; set; }
        /// <summary>The type asked for.</summary>
        public Type MemberType { get; set; }
        public object Identifier { get; set; }
        public bool Optional { get; set; }
        /// <summary>The type of the object being injected into; null for a direct Resolve.</summary>
        public Type ObjectType { get; set; }
        public object ObjectInstance { get; set; }
        public string MemberName { get; set; }

        public InjectContext() { }

        public InjectContext(DiContainer container, Type memberType, object identifier = null, bool optional = false)
        {
            Container = container;
            MemberType = memberType;
            Identifier = identifier;
            Optional = optional;
        }
    }
}
