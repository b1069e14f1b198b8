// Stand-in for UnityEngine.UnityException (the Unity engine's general exception).
using System;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }
}
