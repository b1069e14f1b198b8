using UnityEngine;

/// <summary>
/// Sends crash reports. A manual exception is one the game reports itself without anything having
/// thrown (e.g. the app could not start its launcher); it goes to the error log as an exception.
/// </summary>
public static class CrashReportsHandler
{
    public static void ReportManualException(string message)
    {
        Debug.LogException(new System.Exception(message));
    }
}
