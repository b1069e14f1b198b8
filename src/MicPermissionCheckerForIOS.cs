/*
 * Wraps native iOS calls for checking microphone permission and opening the app's settings page.
 * Each call sits behind a platform check, so other platforms get fixed answers instead: permission
 * granted, no settings page opened, and an Undetermined status.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public static class MicPermissionCheckerForIOS
{
    /// <summary>
    /// Returns true on every platform, even where OpenApplicationSettings does nothing.
    /// </summary>
    public static bool CanOpenApplicationSettings
    {
        get { return true; }
    }
    [DllImport("__Internal", EntryPoint = "iOS7MicCheck")]
    static extern bool iOS7MicCheck();
    public static bool HasMicPermission()
    {
        // Off iPhone the native symbol is never called, so every other platform reports the
        // permission as granted.
        return Application.platform == RuntimePlatform.IPhonePlayer ? iOS7MicCheck() : true;
    }

    [DllImport("__Internal", EntryPoint = "OpenSettings")]
    static extern void OpenSettings();
    public static void OpenApplicationSettings()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            OpenSettings();
        }
    }

    [DllImport("__Internal", EntryPoint = "iOSGetMicrophonePermissionStatus")]
    static extern int iOSGetMicrophonePermissionStatus();
    /// <summary>
    /// Off iPhone the state is reported as Undetermined. The native int is cast directly, so its
    /// numbering must match MicrophonePermission.PermissionState.
    /// </summary>
    public static MicrophonePermission.PermissionState GetMicPermissionStatus()
    {
        return Application.platform == RuntimePlatform.IPhonePlayer ? (MicrophonePermission.PermissionState)iOSGetMicrophonePermissionStatus() : MicrophonePermission.PermissionState.Undetermined;
    }
}
