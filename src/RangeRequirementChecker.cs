using System;
using UniRx;

/// <summary>
/// Whether this device meets what the voice range pages need: a microphone the app may record
/// from. The pages open normally on a result and in demo mode (no microphone) on an error.
/// </summary>
public static class RangeRequirementChecker
{
    /// <summary>
    /// Emits true and completes when recording is allowed. Otherwise ends with an error; with
    /// askPermission the user is asked for the microphone first (for the next visit).
    /// </summary>
    public static IObservable<bool> GetDeviceRangeRequirementResult(bool askPermission)
    {
        if (AndroidMicrophonePermissions.HasPermission())
        {
            return Observable.Return(true);
        }

        if (askPermission)
        {
            AndroidMicrophonePermissions.AskPermission();
        }

        return Observable.Throw<bool>(new InvalidOperationException("Microphone permission is not granted"));
    }
}
