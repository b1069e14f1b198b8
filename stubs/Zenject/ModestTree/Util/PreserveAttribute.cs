// Stand-in for ModestTree.Util.PreserveAttribute: keeps members from being stripped; no effect here.
using System;

namespace ModestTree.Util
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class PreserveAttribute : Attribute
    {
    }
}
