// Part of the Zenject stand-in: how a binding makes its object (set by the From… binders).
using System;
using System.Collections.Generic;

namespace Zenject
{
    /// <summary>Makes an object for a binding: (container, concrete type, request, extra arguments, store) -> object.
    /// "store" must be called as soon as the object exists (before its members are injected), so that cached and
    /// single scopes hand the same object to circular member injections.</summary>
    internal delegate object BindCreator(DiContainer container, Type concreteType, InjectContext context, List<object> args, Action<object> store);
}
