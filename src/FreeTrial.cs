/*
 * Decides whether the current profile may start a free trial and shows the prompt that starts one.
 * The static members compute the trial length and eligibility from remote settings and the
 * profile's subscription. An instance holds one callback and one notification subscription.
 * RequestSubscription shows a choice popup. On mobile, accepting opens FreeTrialMenuPage.
 * Elsewhere it calls StartFreeTrial, which shows a waiting popup and listens for a "subscribed"
 * notification to close it.
 */
using System;
using JetBrains.Annotations;
using UniRx;

public class FreeTrial
{
    private const int DefaultFreeTrialLengthInDays = 7;

    /// <summary>
    /// The remote iOS duration is used only when trials are enabled and running on iOS. Every other
    /// case gets 7 days.
    /// </summary>
    [UsedImplicitly] public static int FreeTrialLength => VariableDeclarations.Revenue.FreeTrialEnabled && PlatformDefines.IOS 
        ? VariableDeclarations.Revenue.IosPlansFreeTrialDuration.Value 
        : DefaultFreeTrialLengthInDays;
    
    /// <summary>
    /// For a length of 7 this gives "7 days".
    /// </summary>
    [UsedImplicitly] public static string FreeTrialLengthString() { return $"{FreeTrialLength} days"; }

    public static bool FreeTrialIsAvailable()
    {
        if (ProfileManager.Instance == null || ProfileManager.Instance.Current == null)
        {
            return false;
        }

        // Returns false unless ProfileHadFreeTrial is true, which means neither FreeTrialStarted
        // nor WasFreeTrialEligible is set. Even then the trial feature flag must be on.
        if (!ProfileHadFreeTrial())
        {
            return false;
        }

        return VariableDeclarations.Revenue.FreeTrialEnabled;
    }

    /// <summary>
    /// Requires a current profile; only FreeTrialIsAvailable checks for it first.
    /// </summary>
    public static bool ProfileHadFreeTrial()
    {
        bool userHasFreeTrialBefore = ProfileManager.Instance.Current.Subscription.FreeTrialStarted;
        bool userWasFreeTrialEligible = ProfileManager.Instance.Current.Subscription.WasFreeTrialEligible();
        return !userHasFreeTrialBefore && !userWasFreeTrialEligible;
    }


    private NotificationsManager webSocket;
    private Action callback;
    private IDisposable webSocketDisposable;

    public FreeTrial(NotificationsManager webSocket)
    {
        this.webSocket = webSocket;
    }

    public void RequestSubscription(bool premiumAccessNeeded = false, Action callback = null)
    {
        // A later request replaces this callback.
        this.callback = callback;

        string headline;
        string description;

        if (premiumAccessNeeded)
        {
            headline = "You found a premium feature";
            description = $"You need a premium account to access the user generated content. Try Privaren Premium for {FreeTrialLengthString()} free.";
        }
        else
        {
            headline = $"Try Privaren Premium for {FreeTrialLengthString()} free";
            description = "Get unlimited lesson time and full access without interruptions.";
        }

        // There is a single button, so choice 0 is the only accept value. A null choice means the
        // popup was dismissed.
        GenericChoicePopup.Show(headline, description, new[] {"Start free trial"}, OnCallToActionClicked, false);
    }

    private void OnCallToActionClicked(int? choice)
    {
        if (choice.HasValue && choice == 0)
        {
            if (PlatformDefines.IOS || PlatformDefines.Android)
            {
                // This path does not invoke the stored callback.
                FreeTrialMenuPage.Show();
            }
            else
            {
                Internal_RequestSubscription();
            }
        }
        else
        {
            // Cancelled or tapped outside popup
            callback?.Invoke();
        }
    }

    private void Internal_RequestSubscription()
    {
        ActionTracker.AddActionParam(ActionTracker.Source.FreeTrial, null);
        StartFreeTrial();
    }

    public void StartFreeTrial()
    {
        // Only subscription data notifications reach the handler. The subscription stays open
        // until a "subscribed" message arrives or the waiting popup is answered.
        webSocketDisposable = webSocket.IncomingNotifications.OfType<Notification, DataNotification<SubscriptionInfoData>>().Subscribe(OutOfTrialPopup_IncomingNotifications);
        GenericChoicePopup.Show("Waiting...", $"To get your {FreeTrialLengthString()} free trial, please follow the instructions on the opened webpage.", new[] { "Got it!" }, OnWaitingPopupAction, false);
    }

    private void OutOfTrialPopup_IncomingNotifications(DataNotification<SubscriptionInfoData> message)
    {
        switch (message.Data.Type)
        {
            // Other notification types are ignored. If no popup is open, the subscription is also
            // left active.
            case "subscribed":
                if (MenuPage<GenericChoicePopup>.Instance != null)
                {
                    Disposable.SafeDispose(ref webSocketDisposable);
                    MenuPage<GenericChoicePopup>.Instance.OnBackPressed();
                }
                break;
        }
    }

    private void OnWaitingPopupAction(int? choice)
    {
        // The subscription is ended before the callback runs, so no later notification acts on
        // this flow.
        Disposable.SafeDispose(ref webSocketDisposable);

        callback?.Invoke();
    }
}
