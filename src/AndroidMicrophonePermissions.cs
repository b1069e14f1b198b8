/*
 * Checks, requests and opens settings for the Android RECORD_AUDIO permission from Unity, using
 * the Java bridge. HasPermission uses AndroidSDK.Version and then a ContextCompat check on the
 * current activity. AskPermission either raises the system dialog through ActivityCompat or calls
 * AppSettingsRedirect. Each method looks up UnityPlayer.currentActivity afresh and keeps no state,
 * so calls may come in any order.
 */
using UnityEngine;

public static class AndroidMicrophonePermissions
{
    public static bool HasPermission()
    {
        int? sdkVersion = AndroidSDK.Version();
		// Runtime permissions began at API level 23, so an older device (e.g. 22) returns true
		// here. A null version, meaning the lookup failed, falls through to the runtime check.
		if ((sdkVersion != null) && (sdkVersion < 23))
			return true;
		return CheckSelfPremission();
	}

	static bool CheckSelfPremission()
	{
		// The result is false only when checkSelfPermission reports denied. Any JNI exception or
		// null Java object ends in the true return below, with at most a logged warning.
		try
		{
			AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			if (unity != null)
			{
				AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity");
				AndroidJavaObject contextCompat = new AndroidJavaObject("android.support.v4.content.ContextCompat");

				if ((activity != null) && (contextCompat != null))
				{
					int permissionState = contextCompat.CallStatic<int>
						(
							"checkSelfPermission",
							new object[] { activity, "android.permission.RECORD_AUDIO" }
						);

					// Matches Android's PackageManager.PERMISSION_DENIED; granted (0) or any other
					// value falls through to true.
					const int PERMISSION_DENIED = -1;
					if (permissionState == PERMISSION_DENIED)
						return false;
				}
			}
		}
		catch (System.Exception e)
		{
			Debug.LogWarning("Error: CheckSelfPermission. " + e);
		}
		return true;
	}

    // https://stackoverflow.com/questions/15986387/start-native-android-activity-with-unity
    public static void AppSettingsRedirect()
    {
        // This method has no try/catch, so a JNI exception reaches the caller; AskPermission's
        // catch handles it when the call comes from there. The using blocks release each Java
        // reference on exit.
        using (AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        using (AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity"))
        {
            string packageName = activity.Call<string>("getPackageName");
            using (AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri"))
            using (AndroidJavaObject uri = uriClass.CallStatic<AndroidJavaObject>("fromParts", "package", packageName, null))
            {
                using (AndroidJavaObject settings = new AndroidJavaObject("android.content.Intent", "android.settings.APPLICATION_DETAILS_SETTINGS", uri))
                {
                    if (settings != null)
                    {
                        settings.Call<AndroidJavaObject>("addCategory", "android.intent.category.DEFAULT");
                        // 0x10000000 is Intent.FLAG_ACTIVITY_NEW_TASK, so the settings screen
                        // opens as its own task.
                        settings.Call<AndroidJavaObject>("setFlags", 0x10000000);
                        activity.Call("startActivity", settings);
                        return;
                    }
                }

                // Falls back to the general application settings screen only if the detail-page
                // intent is null. The error log below runs only if both are null.
                using (AndroidJavaObject settings = new AndroidJavaObject("android.content.Intent", "android.settings.APPLICATION_SETTINGS", uri))
                {
                    if (settings != null)
                    {
                        settings.Call<AndroidJavaObject>("addCategory", "android.intent.category.DEFAULT");
                        settings.Call<AndroidJavaObject>("setFlags", 0x10000000);
                        activity.Call("startActivity", settings);
                        return;
                    }
                }
            }

            Debug.LogError("Could not redirect to settings");
        }
    }

    public static void AskPermission()
    {
        // Every JNI failure here is logged and swallowed, including one thrown by
        // AppSettingsRedirect, so the caller learns nothing of what appeared.
        try
        {
            AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            if (unity != null)
            {
                AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaObject contextCompat = new AndroidJavaObject("android.support.v4.app.ActivityCompat");

                if ((activity != null) && (contextCompat != null))
                {
                    var permissionsToRequest = new[] { "android.permission.RECORD_AUDIO" };

                    bool shouldShowRequestPermissionRationale = contextCompat.CallStatic<bool>
                        (
                            "shouldShowRequestPermissionRationale",
                            activity, permissionsToRequest[0]
                        );

                    if (shouldShowRequestPermissionRationale)
                    {
                        // 9631 is the request code Android hands back with the result to the
                        // activity's permission callback.
                        contextCompat.CallStatic
                            (
                                "requestPermissions",
                                activity, permissionsToRequest, 9631
                            );
                    }
                    else
                        AppSettingsRedirect();
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("Error: AskPermission. " + e);
        }
    }
}
