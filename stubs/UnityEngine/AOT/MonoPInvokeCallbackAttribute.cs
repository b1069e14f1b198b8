// Stand-in for AOT.MonoPInvokeCallbackAttribute (the Unity/Mono AOT marker for native callbacks): keeps the delegate type.
using System;

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { this.type = type; }

        public Type type { get; private set; }
    }
}
