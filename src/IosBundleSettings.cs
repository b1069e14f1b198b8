/*
 * Calls to this empty method exist only in builds that define UNITY_IOS.
 */
using System.Diagnostics;

public static class IosBundleSettings
{
    [Conditional("UNITY_IOS")]
    public static void SetNoBackupFlag(bool enabled)
    {
    }
}
