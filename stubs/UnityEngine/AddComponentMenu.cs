// Stand-in for UnityEngine.AddComponentMenu (the Unity editor's component menu entry): keeps its path.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { componentMenu = menuName; }

        public string componentMenu { get; private set; }
    }
}
