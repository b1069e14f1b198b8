using System.IO;
using UnityEngine;

/// <summary>
/// The checks made first thing at launch, before audio starts: the log names the platform and the
/// app's version, and the cache folder is made if it is not there yet, since downloads are kept in
/// it.
/// </summary>
public static class StartupChecks
{
    public static void Run()
    {
        string cachePath = Application.temporaryCachePath;
        Debug.Log("Startup checks: platform " + Application.platform + ", version " + Application.version);
        if (!string.IsNullOrEmpty(cachePath) && !Directory.Exists(cachePath))
        {
            Directory.CreateDirectory(cachePath);
        }
    }
}
