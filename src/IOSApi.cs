/*
 * Calls to SetEnabled compile away unless the UNITY_IOS symbol is defined.
 */
using System.Diagnostics;

public static class IOSApi
{
    [Conditional("UNITY_IOS")]
    public static void SetEnabled(bool enabled)
    {
    }
}
