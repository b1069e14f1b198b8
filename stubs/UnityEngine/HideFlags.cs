// Stand-in for UnityEngine.HideFlags (the Unity engine's editor visibility/saving flags of an object): kept as a value.
using System;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideAndDontSave = 61
    }
}
