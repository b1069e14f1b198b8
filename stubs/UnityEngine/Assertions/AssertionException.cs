// Stand-in for UnityEngine.Assertions.AssertionException (the exception of the Unity engine's assertions).
// The game only imports the namespace; no assertion method is called, so only this type is written.
using System;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(message + (string.IsNullOrEmpty(userMessage) ? string.Empty : "\n" + userMessage)) { }
    }
}
