using System.Runtime.InteropServices;

/// <summary>
/// The game's calls into the iOS app's own native code (linked into the app, hence "__Internal").
/// Only reached on iOS: MicrophonePermission asks it nothing on other platforms.
/// </summary>
public static class NativeInterface
{
    [DllImport("__Internal", EntryPoint = "iOSGetMicrophonePermissionStatus")]
    static extern int iOSGetMicrophonePermissionStatus();

    [DllImport("__Internal", EntryPoint = "iOS7MicCheck")]
    static extern bool iOS7MicCheck();

    /// <summary>
    /// The system's answer to the microphone permission: denied (-1), not asked yet (0) or granted (1).
    /// </summary>
    public static MicrophonePermission.PermissionState MicrophonePermission()
    {
        return (MicrophonePermission.PermissionState)iOSGetMicrophonePermissionStatus();
    }

    public static bool AllowMicrophone()
    {
        return iOS7MicCheck();
    }
}
