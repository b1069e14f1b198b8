// Stand-in for Zenject's [ZenjectAllowDuringValidation]: marks installers that may run during validation; no
// validation runs here, so it has no effect.
using System;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ZenjectAllowDuringValidationAttribute : Attribute
    {
    }
}
