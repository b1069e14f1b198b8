/*
 * Checks microphone permission and brings the audio engine to a working input state, reporting
 * failures through popups and analytics. Allowed holds the last check: the static constructor
 * fills it on platforms other than iOS, and each subscription to RequirePermission refreshes it.
 * On subscription, RequirePermission asks for permission when it is denied, starts or resumes the
 * engine, sends any engine error through the audio setup dialog, and then runs the calibration
 * check. Success is a single Unit. Failure either raises MissingPermissionException or completes
 * with no value, depending on shouldThrow.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public static class MicrophonePermission
{
    public enum PermissionState
    {
        Denied = -1,
        Undetermined = 0,
        Granted = 1
    }

    /// <summary>
    /// Only iOS asks the native layer; every other platform reports Undetermined here, whatever
    /// Allowed holds.
    /// </summary>
    public static PermissionState Permission => PlatformDefines.IOS
                                                          ? NativeInterface.MicrophonePermission()
                                                          : PermissionState.Undetermined;

    public static bool Allowed { get; private set; }

    static MicrophonePermission()
    {
        // This is always allowed on IOS, so only want to check permission with android
        if (!PlatformDefines.IOS)
        {
            Allowed = CheckMicrophonePermission();
        }
    }

    static bool CheckMicrophonePermission()
    {
        if (PlatformDefines.Android)
        {
            return AndroidMicrophonePermissions.HasPermission();
        }
        else if (PlatformDefines.IOS)
        {
            return NativeInterface.AllowMicrophone();
        }

        // Platforms other than Android and iOS count as allowed.
        return true;
    }

    /// <summary>
    /// Carries the failure reason when RequirePermission is called with shouldThrow set.
    /// </summary>
    public class MissingPermissionException : Exception
    {
        public enum EReason
        {
            NotAllowed,
            NoAudioInput,
            CalibrationError
        }

        public MissingPermissionException(EReason reason)
        {
            Reason = reason;
        }

        public EReason Reason { get; private set; }
    }

    public static IObservable<Unit> RequirePermission(bool shouldThrow = false)
    {
        // Deferred, so each subscription checks permission when it subscribes rather than when the
        // observable is built.
        return Observable.Defer(() =>
        {
            // With shouldThrow false, failures complete without a value, so callers can only tell
            // success by receiving the Unit.
            Func<MissingPermissionException.EReason, IObservable<Unit>> Throw = reason =>
            {
                return shouldThrow
                       ? Observable.Throw<Unit>(new MissingPermissionException(reason))
                       : Observable.Empty<Unit>();
            };

            // Check if permission is allowed
            var didWeAlreadyHaveTheAccess = Allowed;
            // The old value was read first, so the code below can tell a fresh grant from an
            // earlier one.
            Allowed = CheckMicrophonePermission();
            if (Allowed == false)
            {
                // Shows the request popup but returns the failure at once; the observable does not
                // wait for the user's answer.
                AskPermission();

                return Throw(MissingPermissionException.EReason.NotAllowed);
            }

            var engine = AudioEngine.Instance;

            // Create and return observable stream
            IObservable<Unit> dial = Observable.Return(Unit.Default);

            // The first use after a grant logs the grant and starts the engine with defaults. This
            // includes the first call on iOS, where the constructor leaves Allowed false.
            if (didWeAlreadyHaveTheAccess == false)
            {
                NotifyMicrophonePermission(true);
                dial = engine.StartWithDefaults(true);
            }
            else if (AudioEngine.Instance.CheckInput() == false)
            {
                // Input is granted but not live. The engine is resumed behind a waiting screen and
                // started with defaults if input is still missing. The screen closes on either a
                // value or an error.
                dial = engine.Resume()
                             .DoOnSubscribe(() => GenericWaitingScreen.StartWaiting(engine, "Resuming..."))
                             .ContinueWith(_ => engine.CheckInput() ? Observable.Return(Unit.Default)
                                                                 : engine.StartWithDefaults(true))
                             .Do(_ => GenericWaitingScreen.StopWaiting(engine),
                                 _ => GenericWaitingScreen.StopWaiting(engine));
            }

            // If there are any other problems connecting, try to reset the audio settings first.
            return dial.Catch<Unit, Exception>(exception => NoInputDialog().ContinueWith(Throw(MissingPermissionException.EReason.NoAudioInput)))
                       .ContinueWith(_ =>
                       {
                           // Runs after the dial completes. A true result from the calibration
                           // check counts as success, and false as a calibration failure.
                           return AudioCalibration.ShowIfNeedCalibrating(true)
                                                  .ContinueWith(didCancel =>
                                                  {
                                                      if (didCancel)
                                                      {
                                                          return Observable.Return(Unit.Default);
                                                      }
                                                      return Throw(MissingPermissionException.EReason.CalibrationError);
                                                  });
                       });
        });
    }

    static IObservable<Unit> NoInputDialog()
    {
        // The popup's action opens the audio setup page, and the observable below waits on that
        // page.
        GenericErrorPopup.Show("Please select an audio input!", () => SimpleMenuPage<AudioSetupMenuPage>.Show());

        return MenuPage<AudioSetupMenuPage>.Visible
                                           .SkipWhile(visible => visible) // first we need it open
                                           .Take(1) // then we need it closed
                                           .AsUnitObservable(); // we don't care how it was closed
    }

    static void AskPermission()
    {
        NotifyMicrophonePermission(false);
        // Only the first button retries; the other button leaves permission as it was.
        GenericChoicePopup.Show("Please allow microphone access", "Privaren only uses microphone to listen to you playing in order to give you feedback", new[]{"OK","Cancel"}, (index) =>
        {
            if (index == 0)
            {
                NotifyRetryMicrophonePermission();
                AndroidMicrophonePermissions.AskPermission();
            }
        }, false);
    }

    static void NotifyMicrophonePermission(bool didAllow)
    {
        Analytics.LogEvent("Microphone Permission", new Dictionary<string, object> {
            { "Microphone Permission Allowed", didAllow }
        }, true, true);
    }

    static void NotifyRetryMicrophonePermission()
    {
        Analytics.LogEvent("Microphone Permission Retry", null, true, true);
    }
}
