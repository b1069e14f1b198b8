using UnityEngine;
using System.Runtime.InteropServices;

public static class NVPermissionStatus
{
	[DllImport ("__Internal")] private static extern bool iOS7MicCheck();

	//this function opens the settings for the application
	[DllImport ("__Internal")] private static extern void OpenSettings();

	[DllImport ("__Internal")] private static extern int iOSGetMicrophonePermissionStatus();

	/// <summary>
	/// Always true, even where OpenApplicationSettings does nothing.
	/// </summary>
	public static bool CanOpenApplicationSettings => true;

	/// <summary>
	/// Platforms other than iOS report the permission as granted without checking.
	/// </summary>
	public static bool HasMicrophonePermissions() {
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			return iOS7MicCheck();
		} else {
			return true;
		}
	}

	// Opens the App settings window
	public static void OpenApplicationSettings() {
		if ( Application.platform == RuntimePlatform.IPhonePlayer ) {
			OpenSettings();
		}
	}

	/// <summary>
	/// The native int is cast directly, so its values must match the PermissionState member
	/// values. Platforms other than iOS report Undetermined, as MicrophonePermission.Permission does.
	/// </summary>
	public static MicrophonePermission.PermissionState GetMicrophonePermissionStatus() {
		return Application.platform == RuntimePlatform.IPhonePlayer ? (MicrophonePermission.PermissionState)iOSGetMicrophonePermissionStatus() : MicrophonePermission.PermissionState.Undetermined;
	}
}
