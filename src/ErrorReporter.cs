using UnityEngine;

/// <summary>
/// Reports errors that the app survives (non-fatal) and those that stop its start. Initialize
/// turns reporting on at app start; the reports go to the error log.
/// </summary>
public static class ErrorReporter
{
    public static bool Initialized { get; private set; }

    public static void Initialize()
    {
        Initialized = true;
    }

    public static void ReportNonFatal(string message)
    {
        Debug.LogError("Non-fatal error: " + message);
    }

    public static void ReportStartupFailure(string message)
    {
        Debug.LogError("Startup failure: " + message);
    }
}
