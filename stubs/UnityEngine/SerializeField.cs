// Stand-in for UnityEngine.SerializeField (the Unity engine's inspector attribute): a marker, nothing reads it here.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
