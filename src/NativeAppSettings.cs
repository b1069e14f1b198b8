/*
 * Puts three native iOS calls, linked in through __Internal, behind a platform check so only the
 * iPhone player calls them. On other platforms settings cannot be opened, microphone access
 * reports true, and the open request does nothing.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public static class NativeAppSettings
{
    [DllImport("__Internal")]
    private static extern bool iOS7MicCheck();

    [DllImport("__Internal")]
    private static extern bool CanOpenSettings();

    [DllImport("__Internal")]
    private static extern void OpenSettings();

    public static bool CanOpenApplicationSettings
    {
        get
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return NativeAppSettings.CanOpenSettings();
            }
            return false;
        }
    }

    public static bool HasMicrophoneAccess()
    {
        return Application.platform != RuntimePlatform.IPhonePlayer || NativeAppSettings.iOS7MicCheck();
    }

    public static void OpenApplicationSettings()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            NativeAppSettings.OpenSettings();
        }
    }
}
