// Stand-in for UnityEngine.MissingReferenceException (the Unity engine's "destroyed or missing object" exception).
using System;

namespace UnityEngine
{
    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }
}
