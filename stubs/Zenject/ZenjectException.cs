// Stand-in for Zenject's ZenjectException: thrown when the container can't do what was asked (e.g. a missing binding).
using System;

namespace Zenject
{
    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message) { }
        public ZenjectException(string message, Exception inner) : base(message, inner) { }
    }
}
