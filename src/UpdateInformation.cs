using UnityEngine;

/// <summary>
/// What the running build is, for the developer overlay and update checks.
/// </summary>
public static class UpdateInformation
{
    /// <summary>The app's version string, e.g. "1.0.0".</summary>
    public static string GetAppVersionString()
    {
        return Application.version;
    }
}
