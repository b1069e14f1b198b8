// Stand-in for UnityEngine.HideInInspector (the Unity engine's inspector attribute): a marker, nothing reads it here.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }
}
