using UnityEngine;

/// <summary>
/// What the app runs on, for the version label of the support page.
/// </summary>
public static class EnvironmentInfo
{
    /// <summary>The app version and the platform, e.g. "Version 1.0.0 (LinuxPlayer)".</summary>
    public static string GetEnvironmentInfoString()
    {
        return "Version " + Application.version + " (" + Application.platform + ")";
    }
}
