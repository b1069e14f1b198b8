// Stand-in for Newtonsoft.Json.Shims.PreserveAttribute (the Unity build of Json.NET): marks constructors
// and members that code stripping must keep; it has no effect here.
using System;

namespace Newtonsoft.Json.Shims
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class PreserveAttribute : Attribute
    {
    }
}
