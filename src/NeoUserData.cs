/*
 * Turns a user dictionary into subscription state and answers queries about access and upgrade
 * paths. Assign first resets the subscription type, plan and PremiumPlan. It then copies the raw
 * fields and returns early for users who are not subscribed, so those defaults stay in place. The
 * query methods recompute from the stored strings on every call. IsSubscribed compares
 * SubscribedUntil with the current UTC time, so its answer can change without another Assign.
 * HasAccessToSubscription also depends on ProfileManager.CurrentInstrument. IsUpgradable gates
 * GetUpgradability, which then maps the subscription type to an upgrade route.
 */
using Extensions;
using Milabex.LMS.Api;
using Milabex.LMS.Api.Models;
using Platforms;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NeoUserData
{
    private const string SUBSCRIPTION_END = "subscribed-until";
    private const string SubscribedInstrumentKey = "subscribed_instrument";
    private const string PaymentIncidentKey = "payment_incident";
    /// <summary>
    /// Sentinel value of subscribed-until that means no end date; it is matched exactly before any
    /// date parsing is tried.
    /// </summary>
    private const string IndefinetlyString = "Indefinetly";
    private const string AllInstrumentsString = "all";

    public enum UserUpgradability
    {
        NotUpgradable,
        StandaloneUpgradable, //handle purchase on app
        EmailUpgradable, //v1 ios     
        GuitarBotsContactSupport
    }

    public SubscriptionPlan Plan { get; private set; }

    public string PremiumPlan { get; private set; }
    public string PremiumPlanLicensedContent { get; private set; }
    public string SubscribedInstrument { get; private set; }
    public string PaymentIncident { get; private set; }
    public string SubscribedUntil { get; private set; }
    public bool LicensedContent { get; private set; }

    public bool OneClickUpgrade { get; private set; }
    public bool OnFreeTrial { get; private set; }
    public bool HadFreeTrial { get; private set; }
    public SubscriptionType SubscriptionType { get; private set; }

    public void Assign(Dictionary<string, object> lmsUser)
    {
        // The reset has to come before the early return below, so that an unsubscribed user ends
        // with NoSubscription, an empty PremiumPlan and a null Plan.
        SubscriptionType = SubscriptionType.NoSubscription;
        PremiumPlan = string.Empty;
        Plan = null;

        PaymentIncident = lmsUser.Get<string>(PaymentIncidentKey);
        SubscribedUntil = lmsUser.Get<string>(NeoUserData.SUBSCRIPTION_END);
        SubscribedInstrument = lmsUser.Get(NeoUserData.SubscribedInstrumentKey, defaultValue: "guitar");
        LicensedContent = lmsUser.Get("licensed_content", defaultValue: false);
        OneClickUpgrade = lmsUser.Get("one_click_upgrade", defaultValue: false);

        var freeTrial = lmsUser.Get("free_trial", defaultValue: string.Empty);

        // Any non-empty value counts as a past trial, and only "in_use" marks it active. For
        // example, "expired" gives HadFreeTrial true and OnFreeTrial false.
        if(freeTrial == string.Empty)
        {
            HadFreeTrial = false;
        }
        else
        {
            OnFreeTrial = freeTrial == "in_use";
            HadFreeTrial = true;
        }

        // IsSubscribed reads SubscribedUntil, so this check has to follow the assignment above.
        if (!IsSubscribed())
        {
            return;
        }

        string planString = string.Empty;

        if (lmsUser.ContainsKey("subscription-plan"))
        {
            var plan = lmsUser.Get<string>("subscription-plan", false);
            Plan = SubscriptionPlan.GetFromApiString(plan);

            if (Plan != null)
            {
                // When the API string maps to no plan, Plan stays null and planString stays empty,
                // so PremiumPlan shows only the instrument part.
                planString = Plan.GetUpgradeString();
            }
        }

        // If the key is missing, the type stays NoSubscription even though the date says the user
        // is subscribed.
        if (lmsUser.ContainsKey("subscription_type"))
        {
            // Matching is a substring test on the lower-cased value, so any extra text around the
            // token still matches.
            var type = lmsUser.Get<string>("subscription_type", false).ToLower();

            // Stripe is tested in a separate if. The chain below overwrites it only when another
            // token also appears, e.g. "stripe_ios" ends as IosSubscription.
            if(type.Contains("stripe"))
            {
                SubscriptionType = SubscriptionType.StripeSubscription;
            }

            if(type.Contains("adyen"))
            {
                SubscriptionType = SubscriptionType.AdyenSubscription;
            }
            else if (type.Contains("ios"))
            {
                SubscriptionType = SubscriptionType.IosSubscription;
            }
            else if (type.Contains("googleplay"))
            {
                SubscriptionType = SubscriptionType.AndroidGooglePlaySubscription;
            }
            else if (type.Contains("guitarbots"))
            {
                SubscriptionType = SubscriptionType.GuitarBotsSubscription;
            }
            else if (type.Contains("free_trial"))
            {
                SubscriptionType = SubscriptionType.GenericFreeTrial;
            }
        }

        var instrumetString = string.Empty;

        if (!string.IsNullOrEmpty(SubscribedInstrument))
        {
            if (SubscribedInstrument == AllInstrumentsString)
            {
                instrumetString = "All Instruments";
            }
            else
            {
                // Capitalises the first character only, e.g. "piano" becomes "Piano". The
                // IsNullOrEmpty check above guarantees index 0 exists.
                instrumetString = SubscribedInstrument[0].ToString().ToUpper() + SubscribedInstrument.Substring(1);
            }
        }

        // The space is added only when there is instrument text. With "piano" and no plan string,
        // PremiumPlan is "Piano " with a trailing space.
        var instrumentPrefix = string.IsNullOrEmpty(instrumetString) ? string.Empty : instrumetString + " ";
        var planSuffix = string.IsNullOrEmpty(planString) ? string.Empty : planString;

        PremiumPlan = instrumentPrefix + planSuffix;

        var premiumPlus = LicensedContent ? "Premium+" : "Premium";

        // The format always inserts both spaces, so empty parts leave gaps, e.g. "all" with
        // licensed content and no plan gives "All Instruments Premium+ ".
        PremiumPlanLicensedContent = string.Format("{0} {1} {2}", instrumetString, premiumPlus, planString);
    }
   
    public bool IsPaymentIncidentSevere()
    {
        // A severe incident counts only while the subscription is still active.
        return IsSubscribed() && PaymentIncident == "severe";
    }

    public bool IsForever()
    {
        return SubscribedUntil == IndefinetlyString;
    }

    /// <summary>
    /// A null date is not subscribed, and the sentinel is subscribed forever. Otherwise the date
    /// must parse and lie strictly after now, so the expiry instant itself and unparsable text both
    /// return false.
    /// </summary>
    public bool IsSubscribed()
    {
        if (SubscribedUntil == null)
        {
            return false;
        }

        if (SubscribedUntil == IndefinetlyString)
        {
            return true;
        }

        System.DateTime subscribedUntil;

        if (DateUtils.TryParse(SubscribedUntil, out subscribedUntil))
        {
            return DateUtils.UtcNow() < subscribedUntil;
        }

        return false;
    }

    public bool PremiumPlusPlan()
    {
        // Premium+ needs licensed content and also access for the current instrument.
        return HasAccessToSubscription() && LicensedContent;
    }

    /// <summary>
    /// The checks run in order. An empty instrument grants guitar only, licensed content or "all"
    /// grants every instrument, and anything else must equal the current instrument's ApiString
    /// exactly.
    /// </summary>
    public bool HasAccessToSubscription()
    {
        if(!IsSubscribed())
        {
            return false;
        }

        if(string.IsNullOrEmpty(SubscribedInstrument) && ProfileManager.CurrentInstrument == Instrument.Guitar)
        {
            return true;
        }

        if (LicensedContent)
            return true;

        if (SubscribedInstrument == AllInstrumentsString)
            return true;

        return SubscribedInstrument == ProfileManager.CurrentInstrument.ApiString();
    }

    /// <summary>
    /// Only subscriptions with the "Indefinetly" end date qualify. GuitarBots returns true before
    /// any plan check, and Stripe, Adyen and iOS continue to the plan rules. Every other type is
    /// rejected.
    /// </summary>
    public bool IsUpgradable()
    {
        if(!IsForever())
        {
            return false;
        }

        switch (SubscriptionType)
        {
            case SubscriptionType.GuitarBotsSubscription:
            {
                return true;
            }
            case SubscriptionType.StripeSubscription:
            case SubscriptionType.AdyenSubscription:
            {
                break;
            }
            case SubscriptionType.IosSubscription:
            {
                break;
            }
            default:
            {
                return false;
            }
        }

        // A yearly plan for all instruments is treated as the top tier, so nothing is left to
        // upgrade to.
        if (Plan != null && Plan.SubscriptionPeriod == SubscriptionPlan.Period.Yearly && Plan.ForAllInstruments)
        {
            return false;
        }

        // Licensed-content users can upgrade only when licensed plans are supported.
        if (!LicensedPremiumMenuPage.LicensedContentPlansSupported() && LicensedContent)
        {
            return false;
        }

        if (Plan != null && Plan.SubscriptionPeriod == SubscriptionPlan.Period.Yearly && LicensedContent)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Maps an upgradable user to a route. iOS gets in-app purchase only on an iOS build with
    /// one-click upgrade and licensed plan support, and email otherwise. Stripe and Adyen purchase
    /// in the app, and GuitarBots users are sent to support.
    /// </summary>
    public UserUpgradability GetUpgradability()
    {
        if(!IsUpgradable())
        {
            return UserUpgradability.NotUpgradable;
        }

        if (SubscriptionType == SubscriptionType.IosSubscription)
        {
            if(PlatformDefines.IOS && OneClickUpgrade && LicensedPremiumMenuPage.LicensedContentPlansSupported())
            {
                return UserUpgradability.StandaloneUpgradable;
            }

            return UserUpgradability.EmailUpgradable;
        }
        else if (SubscriptionType == SubscriptionType.StripeSubscription || SubscriptionType == SubscriptionType.AdyenSubscription)
        {
            return UserUpgradability.StandaloneUpgradable;
        }
        else if(SubscriptionType == SubscriptionType.GuitarBotsSubscription)
        {
            return UserUpgradability.GuitarBotsContactSupport;
        }
        else
        {
            return UserUpgradability.NotUpgradable;
        }
    }

    public bool IsPaidWithAdyen()
    {
        return SubscriptionType == SubscriptionType.AdyenSubscription;
    }
}

/// <summary>
/// Set by NeoUserData.Assign from the subscription_type text. It stays NoSubscription when the user
/// is not subscribed or no token matches.
/// </summary>
public enum SubscriptionType
{
    NoSubscription,
    StripeSubscription,
    AdyenSubscription,
    IosSubscription,
    AndroidGooglePlaySubscription,
    GuitarBotsSubscription,
    GenericFreeTrial,
}
