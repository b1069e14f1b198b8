using System;
using System.Collections.Generic;

/// <summary>
/// Built from the server's premium payload. Provider, Plan and plan labels are filled only while
/// the subscription is active.
/// </summary>
public class Subscription
{
    public enum SubscriptionKind
    {
        NoSubscription,
        StripeSubscription,
        AdyenSubscription,
        IosSubscription,
        AndroidGooglePlaySubscription,
        LorreRelSubscription,
        GenericFreeTrial
    }

    public enum AppUpgradabilityType
    {
        NotUpgradable,
        AppUpgradable,
        EmailUpgradable,
        LorreRelContactSupport
    }

    private const string SubscribedUntilKey = "subscribed-until";
    private const string SubscribedInstrumentKey = "subscribed_instrument";
    private const string PaymentIncidentKey = "payment_incident";
    private const string SubscribedUntilForeverString = "Indefinetly";
    private const string WildcardInstrumentString = "all";

    public SubscriptionProductInfo Plan { get; private set; }
    public string PremiumPlan { get; private set; }
    public string PremiumPlanLicensedContent { get; private set; }
    public string SubscribedInstrument { get; private set; }
    public string PaymentIncident { get; private set; }
    public string SubscribedUntil { get; private set; }
    public bool LicensedContent { get; private set; }
    public bool OneClickUpgrade { get; private set; }
    public bool OnFreeTrial { get; private set; }
    public bool FreeTrialStarted { get; private set; }
    public bool FreeTrialEnded { get; private set; }
    public SubscriptionKind SubscriptionType { get; private set; }

    /// <summary>
    /// Licensed-song catalogs always get 7 days. The server-set duration applies only on iOS with
    /// the trial flag on.
    /// </summary>
    public static int FreeTrialLength
    {
        get
        {
            if (VariableDeclarations.Retention.LicensedSongs)
            {
                return 7;
            }

            if (VariableDeclarations.Revenue.FreeTrialEnabled &&
                PlatformDefines.IOS)
            {
                return VariableDeclarations.Revenue.IosPlansFreeTrialDuration.Value;
            }

            return 7;
        }
    }
    
    public void Initialize(Dictionary<string, object> premiumInfo)
    {
        // Reset first, so an inactive subscription leaves these at their empty values.
        SubscriptionType = SubscriptionKind.NoSubscription;
        PremiumPlan = string.Empty;
        Plan = null;

        PaymentIncident = ConversionHelper.Get<string>(premiumInfo, PaymentIncidentKey, true, null);
        SubscribedUntil = ConversionHelper.Get<string>(premiumInfo, SubscribedUntilKey, true, null);
        // A missing instrument is read as "guitar".
        SubscribedInstrument = ConversionHelper.Get(premiumInfo, SubscribedInstrumentKey, true, "guitar");
        LicensedContent = ConversionHelper.Get(premiumInfo, "licensed_content", true, false);
        OneClickUpgrade = ConversionHelper.Get(premiumInfo, "one_click_upgrade", true, false);
        // Missing or empty means the trial never started. "in_use" and "used" set the two flags;
        // any other value counts as started, but neither on nor ended.
        var freeTrial = ConversionHelper.Get(premiumInfo, "free_trial", true, string.Empty);
        FreeTrialStarted = !string.IsNullOrEmpty(freeTrial);
        OnFreeTrial = FreeTrialStarted && freeTrial == "in_use";
        FreeTrialEnded = FreeTrialStarted && freeTrial == "used";

        // Lapsed users get trial and incident fields, but no plan or provider.
        if (!IsSubscriptionActive())
        {
            return;
        }

        var subscriptionPeriod = string.Empty;
        if (premiumInfo.ContainsKey("subscription-plan"))
        {
            var subPlan = ConversionHelper.Get<string>(premiumInfo, "subscription-plan", false, null);
            Plan = SubscriptionProductInfo.FromProductId(subPlan);
            if (Plan != null)
            {
                subscriptionPeriod = Plan.GetDescription();
            }
        }

        if (premiumInfo.ContainsKey("subscription_type"))
        {
            // Matching is by substring on the lowercased value.
            var subType = ConversionHelper.Get<string>(premiumInfo, "subscription_type", false, null).ToLower();
            if (subType.Contains("stripe"))
            {
                SubscriptionType = SubscriptionKind.StripeSubscription;
            }

            if (subType.Contains("adyen"))
            {
                SubscriptionType = SubscriptionKind.AdyenSubscription;
            }
            else if (subType.Contains("ios")) // "Apple_In_App_Purchase"
            {
                SubscriptionType = SubscriptionKind.IosSubscription;
            }
            else if (subType.Contains("googleplay"))
            {
                SubscriptionType = SubscriptionKind.AndroidGooglePlaySubscription;
            }
            else if (subType.Contains("lorrerel"))
            {
                SubscriptionType = SubscriptionKind.LorreRelSubscription;
            }
            else if (subType.Contains("free_trial"))
            {
                SubscriptionType = SubscriptionKind.GenericFreeTrial;
            }
        }

        // Cheating a bit here to avoid the cost of altering the API
        var premiumInstrument = string.Empty;
        // Capitalises only the first letter, e.g. "guitar" becomes "Guitar".
        if (!string.IsNullOrEmpty(SubscribedInstrument))
        {
            if (SubscribedInstrument==WildcardInstrumentString)
            {
                premiumInstrument = "All Instruments";
            }
            else
            {
                premiumInstrument = char.ToUpper(SubscribedInstrument[0]) + SubscribedInstrument.Substring(1);
            }
        }

        // With no period this leaves a trailing space, e.g. "Guitar ".
        var premiumPlan = string.IsNullOrEmpty(premiumInstrument) ? string.Empty : premiumInstrument + " ";
        premiumPlan += string.IsNullOrEmpty(subscriptionPeriod) ? string.Empty : subscriptionPeriod;
        PremiumPlan = premiumPlan;

        var plus = LicensedContent ? "Premium+" : "Premium";
        // Both spaces are always present, so the result is " Premium " when instrument and period
        // are both empty.
        PremiumPlanLicensedContent = $"{premiumInstrument} {plus} {subscriptionPeriod}";
    }

    /// <summary>
    /// The end date of the subscription (UTC); DateTime.MinValue when there is none or it is not a
    /// date (a forever subscription).
    /// </summary>
    public DateTime SubscribedUntilDate
    {
        get
        {
            DateTime until;
            return DateUtility.TryParseIso8601(SubscribedUntil, out until) ? until : DateTime.MinValue;
        }
    }

    /// <summary>
    /// A subscription bought through a payment provider or store renews itself; a forever one, a
    /// free trial or one granted otherwise runs until its date.
    /// </summary>
    public bool IsRenewable()
    {
        return !SubscribedForever() && (SubscriptionType == SubscriptionKind.StripeSubscription || SubscriptionType == SubscriptionKind.AdyenSubscription
            || SubscriptionType == SubscriptionKind.IosSubscription || SubscriptionType == SubscriptionKind.AndroidGooglePlaySubscription);
    }

    public bool PaymentIssues()
    {
        // A "severe" incident counts only while the subscription is active.
        return IsSubscriptionActive() && PaymentIncident == "severe";
    }

    public bool SubscribedForever()
    {
        return (SubscribedUntil == SubscribedUntilForeverString);
    }

    /// <summary>
    /// Null means never subscribed. The forever marker is active regardless of date. Otherwise an
    /// ISO 8601 date is compared with UTC now, and an unparsable date counts as inactive.
    /// </summary>
    public bool IsSubscriptionActive()
    {
        if (SubscribedUntil == null)
        {
            return false;
        }

        if (SubscribedUntil == SubscribedUntilForeverString)
        {
            return true;
        }

        if (DateUtility.TryParseIso8601(SubscribedUntil, out var subscribedUntil))
        {
            return DateUtility.UtcNow() < subscribedUntil;
        }

        return false;
    }

    public bool IsFreeTrialAvailable()
    {
        if (FreeTrialStarted)
        {
            return false; // the user already used the trial or is using it now
        }
        
        if (IsSubscriptionActive())
        {
            return false; // there is an active subscription
        }
        
        return VariableDeclarations.Revenue.FreeTrialEnabled;
    }

    /// <summary>
    /// Whether the profile was once eligible for the free trial. The premium payload says only
    /// whether a trial was started ("free_trial"): a started trial means it was; otherwise this
    /// cannot tell and answers no.
    /// </summary>
    public bool WasFreeTrialEligible()
    {
        return FreeTrialStarted;
    }

    public bool IsLicensedPremiumActive()
    {
        return IsPremiumActive() && LicensedContent;
    }

    public bool IsPremiumActive()
    {
        if (!IsSubscriptionActive())
        {
            return false;
        }

        // An empty instrument grants access only while the current instrument is guitar.
        if (string.IsNullOrEmpty(SubscribedInstrument) && ProfileManager.CurrentInstrument == Instrument.Guitar)
        {
            return true;
        }
        
        if (LicensedContent)
        {
            // If there is either an annual or a lifetime subscription for licensed content, then the
            // user always has full access to their instrument, independent of what
            // SubscribedInstrument may contain.
            return true;
        }

        if (SubscribedInstrument == WildcardInstrumentString)
        {
            return true;
        }

        return SubscribedInstrument == InstrumentEx.ApiString(ProfileManager.CurrentInstrument);
    }

    /// <summary>
    /// Only forever subscriptions qualify. Google Play and generic trials fall to the default and
    /// are never upgradable.
    /// </summary>
    public bool IsUpgradableSubscription()
    {
        if (!SubscribedForever())
        {
            // Free trial setups will fall under this too.
            return false;
        }

        switch (SubscriptionType)
        {
            case SubscriptionKind.LorreRelSubscription:
                return true;
            case SubscriptionKind.StripeSubscription:
            case SubscriptionKind.AdyenSubscription:
            case SubscriptionKind.IosSubscription:
                if (Plan != null && Plan.SubscriptionPeriod == SubscriptionProductInfo.Period.Yearly && SubscribedInstrument == WildcardInstrumentString)
                {
                    return false; // An instrument agnostic annual plan cannot be upgraded.
                }

                if (!LicensedPremiumMenuPage.LicensedContentPlansSupported() && LicensedContent)
                {
                    return false; // Version does not support content repurchase
                }

                if (Plan != null && Plan.SubscriptionPeriod == SubscriptionProductInfo.Period.Yearly && LicensedContent)
                {
                    return false; // Paying for a lifetime plan gets you a yearly licensed content subscription forever.
                }
                
                return true;
            default:
                return false;
        }
    }

    public AppUpgradabilityType AppUpgradeability()
    {
        if (!IsUpgradableSubscription())
        {
            return AppUpgradabilityType.NotUpgradable;
        }

        // iOS subscriptions offer one-click upgrade only inside the iOS app with OneClickUpgrade
        // set. Everywhere else they upgrade by email.
        if (SubscriptionType == SubscriptionKind.IosSubscription)
           if (PlatformDefines.IOS)
            {
                return OneClickUpgrade ? AppUpgradabilityType.AppUpgradable : AppUpgradabilityType.EmailUpgradable;
            }
            else
            {
                return AppUpgradabilityType.EmailUpgradable;
            }

        if (SubscriptionType == SubscriptionKind.StripeSubscription || SubscriptionType == SubscriptionKind.AdyenSubscription)
        {
            return AppUpgradabilityType.AppUpgradable; // For wallet billing we always offer self-service upgrade
        }

        if (SubscriptionType == SubscriptionKind.LorreRelSubscription)
        {
            return AppUpgradabilityType.LorreRelContactSupport;
        }

        // catch-all
        return AppUpgradabilityType.NotUpgradable;
    }

    public bool IsSubscriptionAdyen()
    {
        return SubscriptionType == SubscriptionKind.AdyenSubscription;
    }

    /// <summary>
    /// True when the active subscription covers every instrument (the wildcard instrument).
    /// </summary>
    public bool HasAllInstruments()
    {
        return IsSubscriptionActive() && SubscribedInstrument == WildcardInstrumentString;
    }

    /// <summary>
    /// True when the user can play the whole music library, i.e. premium is active for the
    /// current instrument.
    /// </summary>
    public bool ProvidesFullMusicLibraryAccess()
    {
        return IsPremiumActive();
    }

    /// <summary>
    /// True once the user has ever had a subscription (a subscribed-until date was sent), so the
    /// shop skips its sales slides.
    /// </summary>
    public bool AWBBdKe()
    {
        return SubscribedUntil != null;
    }
}
