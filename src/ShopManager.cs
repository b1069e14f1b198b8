/*
 * Routes the current profile to the right shop, free-trial or upgrade page or popup. It also
 * fetches plan prices from the API and caches them under the profile id, and exposes plan-state
 * checks derived from CurrentPlanId. FetchProducts, which is skipped on iOS, either requests the
 * four default plans or first asks for the user's upgradable plans and then prices them.
 * OnPlansReceived sorts and stores the result, records the profile id and raises ProductsUpdated.
 * Products returns null once another profile is current, so a profile switch needs a new fetch.
 * ParsePrice is a standalone helper that turns displayed price text into a float.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BestHTTP;
using Newtonsoft.Json;
using UnityEngine;
using System.Runtime.CompilerServices;

public static class ShopManager
{
    #region [Private variables]
    /// <summary>
    /// Written only by OnPlansReceived; the private Products setter also exists but stores without
    /// setting a profile id.
    /// </summary>
    private static List<ShopProduct> products;

    /// <summary>
    /// The id of the profile that was current when products was stored; Products compares against
    /// it.
    /// </summary>
    private static string productsProfileId;
    #endregion

    #region [Events]
    /// <summary>
    /// Raised only after a successful plan fetch, never on failure or on the iOS early return.
    /// </summary>
    public static event Action ProductsUpdated;
    #endregion

    public static List<ShopProduct> Products
    {
        get
        {
            // Returns null instead of a stale list when nothing has been fetched yet or the
            // profile has changed since.
            if (products != null && SingletonBehaviour<ProfileManager>.Instance.Current.Id == productsProfileId)
            {
                return products;
            }
            else
            {
                return null;
            }
        }

        private set
        {
            products = value;
        }
    }

    public static string CurrentPlanId
    {
        get
        {
            // Returns null when the ProfileManager singleton is missing and String.Empty when the
            // profile has no plan; callers such as FetchProducts and ShowShop treat both as "no
            // plan" via IsNullOrEmpty.
            if (SingletonBehaviour<ProfileManager>.Instance == null)
            {
                return null;
            }

            if (SingletonBehaviour<ProfileManager>.Instance.Current.Plan != null)
            {
                string planId = SingletonBehaviour<ProfileManager>.Instance.Current.Plan.Id;

                // Only a trailing "_eu" is removed, cut at the last underscore. Example:
                // "yearly_all_eu" becomes "yearly_all".
                if (planId.EndsWith("_eu"))
                {
                    planId = planId.Remove(planId.LastIndexOf('_'));
                }

                return planId;
            }
            else
            {
                return String.Empty;
            }
        }
    }

    public static bool SubscribedToCurrentInstrument
    {
        get
        {
            if (SingletonBehaviour<ProfileManager>.Instance == null)
            {
                return false;
            }

            return SingletonBehaviour<ProfileManager>.Instance.Current.IsSubscribedToCurrentInstrument();
        }
    }

    public static bool HasMonthlySubscriptionForCurrentInstrument
    {
        get
        {
            return SubscribedToCurrentInstrument && !SubscriptionPlan.IsForAllInstruments(CurrentPlanId) && SubscriptionPlan.IsMonthly(CurrentPlanId);
        }
    }

    public static bool HasMonthlySubscriptionForAnotherInstrument
    {
        get
        {
            return !SubscribedToCurrentInstrument && SubscriptionPlan.IsMonthly(CurrentPlanId);
        }
    }

    public static bool HasYearlySubscriptionForOneInstrument
    {
        get
        {
            return !SubscriptionPlan.IsForAllInstruments(CurrentPlanId) && SubscriptionPlan.IsYearly(CurrentPlanId);
        }
    }

    public static bool HasMonthlySubscriptionForAllInstruments
    {
        get
        {
            return CurrentPlanId.Contains("all") && SubscriptionPlan.IsYearly(CurrentPlanId);
        }
    }

    /// <summary>
    /// Response of the profile subscription endpoint; the JSON key upgradable_plans fills
    /// UpgradablePlans.
    /// </summary>
    public class SubscriptionResponse
    {
        [JsonProperty("upgradable_plans")]
        public List<string> UpgradablePlans { get; set; }
    }

    /// <summary>
    /// Plans is filled by Json.NET's default property-name matching.
    /// </summary>
    public class PlansResponse
    {
        public List<ShopProduct> Plans { get; set; }
    }

    /// <summary>
    /// Choices are checked in this order: weekly free trial, iOS weekly-plan info, regular free
    /// trial, the shop for users with no plan or a desktop-upgradable status, then the upgrade
    /// paths.
    /// </summary>
    public static void ShowShop(bool isOnboarding = false, Action onClosed = null)
    {
        // With no profile nothing is shown and onClosed is never called.
        if (SingletonBehaviour<ProfileManager>.Instance.Current == null)
        {
            return;
        }

        if (Experiments.WeeklyPlan.IsEnabled && FreeTrialManager.IsWeeklyFreeTrialAvailable())
        {
            WeeklyFreeTrialMenuPage.Show(onClosed);
        }
        else if (PlatformDefines.IOS && Experiments.WeeklyPlan.IsEnabled)
        {
            // On iOS with the weekly experiment but no weekly trial, only an info popup appears,
            // and onClosed is not passed on.
            ShowIosUpgradeInfo();
        }
        else if (FreeTrialManager.IsFreeTrialAvailable())
        {
            // The trial starts directly during onboarding, or on standalone when neither paywall
            // experiment is on; otherwise the free-trial page asks first.
            bool hardPaywall = Experiments.HardPayWall.IsEnabled || Experiments.FreeTrialOnboardingAd.IsEnabled;
            if ((isOnboarding || (PlatformDefines.Standalone && !hardPaywall)))
            {
                FreeTrialManager.StartFreeTrial(isOnboarding, onClosed);
            }
            else
            {
                FreeTrialMenuPage.Show(onClosed);
            }
        }
        else
        {
            // On desktop, a StandaloneUpgradable user is sent to the regular shop even while
            // holding a plan.
            bool subscribedOnDesktop = PlatformDefines.Standalone && SingletonBehaviour<ProfileManager>.Instance.Current.GetUpgradeStatus() == UserProfile.UpgradeStatus.StandaloneUpgradable;

            if (String.IsNullOrEmpty(CurrentPlanId) || subscribedOnDesktop)
            {
                // The shop variant is chosen only by the higher-iOS-prices experiment.
                if (Experiments.DisplayHigherPricesOnIos.IsEnabled)
                {
                    ShopMenuPage<ShopMenuPageHigherIosPrices>.Show(isOnboarding, onClosed);
                }
                else
                {
                    ShopMenuPage<ShopMenuPage>.Show(isOnboarding, onClosed);
                }
            }
            else
            {
                // Email-upgradable users must add an email first if it is missing; every other
                // status gets the explanatory popup.
                if (SingletonBehaviour<ProfileManager>.Instance.Current.GetUpgradeStatus() == UserProfile.UpgradeStatus.EmailUpgradable)
                {
                    if (SingletonBehaviour<ProfileManager>.Instance.Current.IsEmailMissing())
                    {
                        SimpleMenuPage<AuthAddEmailMenuPage>.Show();
                    }
                    else
                    {
                        EmailUpgradeFlow.Show();
                    }
                }
                else
                {
                    ShowUpgradeNotPossible();
                }
            }
        }
    }

    public static void ShowIosUpgradeInfo()
    {
        string message;

        // The two messages differ only in the trailing 24-hour note, which is shown when the
        // IosUpgrade experiment is off.
        if (Experiments.IosUpgrade.IsEnabled)
        {
            message = "To upgrade to all instruments, please go to your iTunes account on your Apple mobile device and upgrade your Privaren subscription.";
        }
        else
        {
            message = "To upgrade to all instruments, please go to your iTunes account on your Apple mobile device and upgrade your Privaren subscription. Your plan will be upgraded within 24 hours after you have changed it.";
        }

        GenericChoicePopup.Show("Upgrade to All Instruments", message, new[] { "OK" });
    }

    /// <summary>
    /// instant reaches only the higher-prices page; the other pages are hidden with their defaults.
    /// </summary>
    public static void HideShopPages(bool instant)
    {
        ShopMenuPage<ShopMenuPage>.Hide();
        FreeTrialMenuPage.Hide();
        WeeklyFreeTrialMenuPage.Hide();
        ShopMenuPageHigherIosPrices.Hide(instant);
    }

    /// <summary>
    /// StandaloneUpgradable reaches here only off standalone, because ShowShop sends standalone
    /// users of that status to the shop. NotUpgradable and any unknown status share the default
    /// text.
    /// </summary>
    static void ShowUpgradeNotPossible()
    {
        string title, message;

        switch (SingletonBehaviour<ProfileManager>.Instance.Current.GetUpgradeStatus())
        {
            case UserProfile.UpgradeStatus.StandaloneUpgradable:
                title = "Please upgrade on the desktop version";
                message = "Thanks for wanting to upgrade! Because you originally subscribed on our desktop version, we unfortunately can’t process your upgrade on our mobile app.\n\nPlease sign in to the desktop version to upgrade!";
                break;

            case UserProfile.UpgradeStatus.GuitarBotsContactSupport:
                title = "Please contact our support to upgrade";
                message = "Your current subscription has been migrated from GuitarBots and cannot be upgraded until it expires. To upgrade to Privaren for Piano you have to cancel the current subscription first by contacting support@musiclessons.example.";
                break;

            case UserProfile.UpgradeStatus.NotUpgradable:
            default:
                title = "Upgrade not possible";
                message = "Thanks for wanting to upgrade! Unfortunately, we currently don’t support a direct upgrade for your subscription type.\n\nPlease contact support@musiclessons.example.\nWe apologize for the inconvenience.";
                break;
        }

        GenericChoicePopup.Show(title, message, new[] { "OK" });
    }

    public static void FetchProducts()
    {
		// On iOS the existing cache is left unchanged and ProductsUpdated is not raised.
		if(PlatformDefines.IOS) {
			return;
		}

        var plans = new List<string>();
        bool prices = false;

        // prices is true when the profile has a plan, which selects the upgrade path below.
        prices = !String.IsNullOrEmpty(CurrentPlanId);

        if (!prices)
        {
            // Users with no plan get monthly and yearly plans, first for one instrument and then
            // for all instruments. This list order also becomes the display order in
            // OnPlansReceived.
            plans.Add(SubscriptionPlan.GetApiStringForMonthly(false));
            plans.Add(SubscriptionPlan.GetApiStringForYearly(false));
            plans.Add(SubscriptionPlan.GetApiStringForMonthly(true));
            plans.Add(SubscriptionPlan.GetApiStringForYearly(true));

            var promoRequest = new PrivarenApiRequest("/payment/plans/ids", HTTPMethods.Post, null, true);
            promoRequest.AddParameter("plans", plans);

            promoRequest.Execute<PlansResponse>(response => OnPlansReceived(plans, response));
        }
        else
        {
            var request = new PrivarenApiRequest("/users/profile/subscription", HTTPMethods.Get, null, true);

            request.Execute<SubscriptionResponse>(OnSubscriptionReceived);
        }
    }

    /// <summary>
    /// Second step of the upgrade path: prices are requested for the current plan plus every
    /// upgradable plan, with the upgrade flag set.
    /// </summary>
    static void OnSubscriptionReceived(PrivarenApiResponse<SubscriptionResponse> response)
    {
        var plans = new List<string> { CurrentPlanId };

        plans.AddRange(response.Data.UpgradablePlans);

        var request = new PrivarenApiRequest("/payment/plans/ids", HTTPMethods.Post, null, true);
        request.AddParameter("plans", plans);
        request.AddParameter("upgrade", true);

        // Only UpgradablePlans is passed as the order, so the current plan's IndexOf is -1 and it
        // sorts ahead of the upgradable plans.
        request.Execute<PlansResponse>(plansResponse => OnPlansReceived(response.Data.UpgradablePlans, plansResponse));
    }

    static void OnPlansReceived(List<string> planOrder, PrivarenApiResponse<PlansResponse> response)
    {
        // On failure the error is logged and the previous cache, profile id and listeners are left
        // untouched.
        if (!response.IsSuccess)
        {
            Debug.LogError("Failed fetching plan prices: " + response);
            return;
        }

        // OrderBy is stable, so several IDs missing from planOrder all get -1 and keep their
        // returned order at the front.
        products = response.Data.Plans.OrderBy(product => planOrder.IndexOf(product.ID)).ToList();

        // Ties the cache to the profile current when the response arrives, not when the request
        // was sent.
        productsProfileId = SingletonBehaviour<ProfileManager>.Instance.Current.Id;

        if (ProductsUpdated != null)
        {
            ProductsUpdated();
        }
    }

    /// <summary>
    /// Keeps only digits, '.' and ',', then trims non-digits from both ends. The separator's
    /// position decides the scale: three from the end means divide by 100, two from the end means
    /// divide by 10, otherwise the digits are a whole number. Examples: "$1,234.56" gives 1234.56,
    /// "9,5" gives 9.5, and "1.234" gives 1234. Empty text or more digits than an int holds gives
    /// 0.
    /// </summary>
    public static float ParsePrice(string priceText)
    {
        string text;

        text = priceText;

        text = Regex.Replace(text, @"[^0-9.,]", string.Empty);

        int tmpInt;

        // The trimming keeps at least one character, so a lone "." survives and later parses to 0.
        while (text.Length > 1 && !Int32.TryParse(string.Empty + text[text.Length - 1], out tmpInt))
        {
            text = text.Remove(text.Length - 1, 1);
        }

        while (text.Length > 1 && !Int32.TryParse(string.Empty + text[0], out tmpInt))
        {
            text = text.Remove(0, 1);
        }

        float amount = 0;

        if (text.Length >= 4 && (text[text.Length - 3] == '.' || text[text.Length - 3] == ','))
        {
            text = Regex.Replace(text, @"[^0-9]", string.Empty);
            int intAmount;
            Int32.TryParse(text, out intAmount);
            amount = intAmount / 100.0f;
        }
        else if (text.Length >= 3 && (text[text.Length - 2] == '.' || text[text.Length - 2] == ','))
        {
            text = Regex.Replace(text, @"[^0-9]", string.Empty);
            int intAmount;
            Int32.TryParse(text, out intAmount);
            amount = intAmount / 10.0f;
        }
        else
        {
            text = Regex.Replace(text, @"[^0-9]", string.Empty);
            int intAmount;
            Int32.TryParse(text, out intAmount);
            amount = intAmount / 1.0f;
        }

        return amount;
    }
}
