/*
 * Fixed platform flags with derived platform and tablet checks. As initialized here, only Mobile
 * and Android are true, so Platform reports Android, and Tablet depends only on the physical
 * screen diagonal.
 */
using UnityEngine;

public static class PlatformDefines
{
    public static readonly bool Editor;
    public static readonly bool Mobile = true;
    public static readonly bool Standalone;
    public static readonly bool StandaloneOSX;
    public static readonly bool StandaloneWin;
    public static readonly bool StandaloneLinux;
    public static readonly bool IOS;
    public static readonly bool Android = true;
    public static readonly bool VoicePlatforms;

    public static bool Tablet
    {
        get
        {
            if (!PlatformDefines.Mobile)
            {
                return false;
            }
            // Only Android devices with a diagonal over 6.5 inches count as tablets.
            if (PlatformDefines.Android && PlatformDefines.GetScreenDiagonalInches() > 6.5f)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Converts pixel size to inches using Screen.dpi. Example: 1080x1920 at 160 dpi gives 6.75 by
    /// 12 inches, about 13.8 inches diagonal.
    /// </summary>
    private static float GetScreenDiagonalInches()
    {
        float dpi = Screen.dpi;
        // Screen.dpi is 0 when unknown, so 160 is used instead to avoid dividing by zero.
        if (dpi <= 0f)
        {
            dpi = 160f;
        }
        float widthInches = (float)Screen.width / dpi;
        float heightInches = (float)Screen.height / dpi;
        return Mathf.Sqrt(widthInches * widthInches + heightInches * heightInches);
    }

    public static RuntimePlatform Platform
    {
        // The first true flag wins, in the order Android, iOS, macOS, Windows, Linux. If none is
        // set, the running platform is returned.
        get
        {
            if (PlatformDefines.Android)
            {
                return RuntimePlatform.Android;
            }
            if (PlatformDefines.IOS)
            {
                return RuntimePlatform.IPhonePlayer;
            }
            if (PlatformDefines.StandaloneOSX)
            {
                return RuntimePlatform.OSXPlayer;
            }
            if (PlatformDefines.StandaloneWin)
            {
                return RuntimePlatform.WindowsPlayer;
            }
            if (PlatformDefines.StandaloneLinux)
            {
                return RuntimePlatform.LinuxPlayer;
            }
            return Application.platform;
        }
    }
}
