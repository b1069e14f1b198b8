/*
 * Checks microphone permission and reports the outcome through a callback. AskPermissionsFromUser
 * records whether permission was held before, then either reports false and shows a popup whose
 * first button asks the system again, or, on a new grant, starts the audio engine with defaults
 * and logs the grant. It then reports true either directly or through the audio calibration when
 * latency should be measured. Allowed holds the result of the latest check.
 */
using System;
using System.Collections.Generic;
using UniRx;

public static class MicrophonePermissions
{
    public static bool Allowed { get; private set; }

    // Will ask user for microphone permission and then show latency measure ui
    public static void AskPermissionsFromUser(Action<bool> permissionCheckFinished)
    {
        // If microphone permission have changed to true, needed to tell engine to re-initialize preferred mic and latency values.
        var allowedBefore = Allowed;
        Allowed = AndroidMicrophonePermissions.HasPermission();
        if (!Allowed)
        {
            // The callback gets false before the popup is shown.
            permissionCheckFinished(false);
            TellDeniedPermissionToUser();
            return;
        }

        // This runs only on the change from denied to granted, so repeated calls with permission
        // already held do not restart the engine.
        if (!allowedBefore)
        {
            AudioEngine.Instance.StartWithDefaults(false).Subscribe();
        }

        bool permissionGotAllowed = !allowedBefore && Allowed;
        if (permissionGotAllowed)
        {
            TrackAllowMicrophone(true);
        }
        RequestLatencyMeasurementAndEndPermissionCheck(permissionCheckFinished);
    }

    private static void TellDeniedPermissionToUser()
    {
        TrackAllowMicrophone(false);
        string title = "Please allow microphone access";
        string text = "Privaren only uses microphone to listen to you playing in order to give you feedback";
        string[] buttons = new string[] { "OK", "Cancel" };
        GenericChoicePopup.Show(title, text, buttons, OnRetryOptionSelected, false);
    }

    private static void RequestLatencyMeasurementAndEndPermissionCheck(Action<bool> permissionCheck)
    {
        if (!LatencyMeasurement.ShouldMeasure())
        {
            permissionCheck(true);
            return;
        }

        AudioCalibration.Show().Subscribe(permissionCheck);
    }

    private static void TrackAllowMicrophone(bool allowState)
    {
        Analytics.LogEvent("Microphone Permission", "Registration", string.Empty,
            new Dictionary<string, string> { { "Microphone Permission Allowed", allowState.ToString() } },
            true, true); 
    }

    private static void TrackAllowMicrophoneRetry()
    {
        Analytics.LogEvent("Microphone Permission Retry", "Registration", string.Empty, 
            null, true, true);
    }

    private static void OnRetryOptionSelected(int? buttonIndex)
    {
        // Index 0 is the OK button; Cancel or a null index does nothing.
        if (buttonIndex == 0)
        {
            TrackAllowMicrophoneRetry();
            AndroidMicrophonePermissions.AskPermission();
        }
    }
}
