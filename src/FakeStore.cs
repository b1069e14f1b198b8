/*
 * Decides whether the free-trial offer may be shown to the current profile and runs its popups.
 * InitDialog stores the caller's callback in a static field that ContinueDialog also uses.
 * Accepting the offer opens the purchase page on iOS and Android. On other platforms it opens a
 * waiting popup that listens for a server "subscribed" notification. That notification
 * subscription is kept in a static field and is disposed when the notification arrives or when the
 * waiting popup is answered.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public static class FakeStore {
    public const int FreeTrialLength = 7;

    private static System.Action FreeTrialCallback;
    private static int badDealDismissCount;
    private static IDisposable freeTrialSubscription;

    public static bool FreeTrialExperiments {
        // True only when the trial is usable and the experiment flag for the running platform is
        // on; platforms other than iOS, Android and standalone yield false.
        get {
            return CanUseFreeTrial() &&
                   ((Experiments.FreeTrialIosExperiments.IsEnabled && PlatformDefines.IOS) ||
                    (Experiments.FreeTrialAndroidExperiments.IsEnabled && PlatformDefines.Android) ||
                    (Experiments.FreeTrialStandaloneExperiment.IsEnabled && PlatformDefines.Standalone));
        }
    }

    public static string FreeTrialPeriod() {
        // With FreeTrialLength at 7 this yields "7 days", which the dialogs splice into their
        // text.
        return FreeTrialLength + " days";
    }

    public static bool CanUseFreeTrial() {
        if (ProfileManager.Instance == null || ProfileManager.Instance.Current == null) {
            return false;
        }

        if (!IfUserCanSeeFreeTrialPurchases()) {
            return false;
        }

        // Standalone builds need no flag here, while iOS and Android each need their own trial
        // flag enabled.
        return (PlatformDefines.Standalone ||
                (Experiments.FreeTrialIos.IsEnabled && PlatformDefines.IOS) ||
                (Experiments.FreeTrialAndroid.IsEnabled && PlatformDefines.Android));
    }


    public static bool IfUserCanSeeFreeTrialPurchases() {
        // Expects a current profile; CanUseFreeTrial checks for one before calling.
        if (ProfileManager.Instance.Current.HadFreeTrial) {
            return false;
        }

        if (ProfileManager.Instance.Current.HadMultiNotOneMonthPurchases()) {
            return false;
        }

        return true;
    }

    public static void InitDialog(bool premiumSkin = false, System.Action Callback = null) {
        FreeTrialCallback = Callback;

        string title, message;
        if (premiumSkin) {
            title = "You found a premium feature";
            message = "You need a premium account to access the user generated content. " +
                      "Try Privaren Premium for " + FreeTrialPeriod() + " free.";
        }
        else {
            title = "Try Privaren Premium for " + FreeTrialPeriod() + " free";
            message = "Get unlimited lesson time and full access without interruptions.";
        }

        GenericChoicePopup.Show(
            title,
            message,
            new string[] { "Start free trial" },
            (int? res) => {
                // Index 0 is the only button, so any other result, including null, falls through
                // to the stored callback.
                if (res == 0) {
                    if (PlatformDefines.IOS || PlatformDefines.Android) {
                        // On mobile the callback is not run here, and the purchase page is opened
                        // without one.
                        FreeTrialMenuPage.Show();
                    }
                    else {
                        AskForPurchaseDetails();
                    }
                }
                else if (FreeTrialCallback != null) {
                    FreeTrialCallback();
                }
            }
            );
    }

    private static void AskForPurchaseDetails() {
        FeatureGate.CheckFeatureOrGo(FeatureGate.Feature.FreeTrial);
        // Passes on the callback that InitDialog stored, so answering the waiting popup reaches
        // the original caller.
        ContinueDialog(FreeTrialCallback);
    }

    public static void ContinueDialog(System.Action Callback) {
        FreeTrialCallback = Callback;

        // Subscribed before the popup is shown, so a notification that arrives while the popup is
        // open can dismiss it.
        freeTrialSubscription = RestClient.IncomingNotifications
                                          .OfType<ServerNotification, ServerNotification<NotificationData>>()
                                          .Subscribe(
                                              IncomingNotification => {
                                                  switch ((string)IncomingNotification.Data.Type) {
                                                      case "subscribed":
                                                          // Acts only while a popup instance exists; otherwise
                                                          // the subscription stays until the popup callback
                                                          // disposes it.
                                                          if (GenericChoicePopup.Instance != null) {
                                                              Disposable.SafeDispose(ref freeTrialSubscription);
                                                              GenericChoicePopup.Instance.OnBackPressed();
                                                          }

                                                          break;
                                                      default:
                                                          break;
                                                  }
                                              });

        GenericChoicePopup.Show(
            "Waiting...",
            "To get your " + FreeTrialPeriod() + " free trial, please follow the instructions on the opened webpage.",
            new[]
                {
                    "Got it!"
                },
            (int? res) => {
                // Answering the popup ends the listening before the callback runs.
                Disposable.SafeDispose(ref freeTrialSubscription);
                if (FreeTrialCallback != null) {
                    FreeTrialCallback();
                }
            });
    }
}
