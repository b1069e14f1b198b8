// Stand-in for UnityEngine.ExecuteInEditMode (the Unity engine's attribute to run a script in the editor): a
// marker; there is no editor here.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}
