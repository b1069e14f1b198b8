/*
 * Shows a subscription offer page with either one licensed yearly plan or two plans side by side,
 * depending on the mode and the user's current subscription. Show stores the mode and callback on
 * the shared instance and hands off to the base page; its PopulateItems override then filters the
 * shop's products and builds the one-plan or two-plan layout. Each layout fills its labels from
 * ShopItem prices and starts background image downloads, and one static handle keeps the combined
 * subscription so a later Show, a plan switch or OnDestroy can dispose it. Buy buttons act on the
 * chosen ShopItem, and the callback receives true on success or false from the base page's
 * callbacks.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Privaren.Networking;
using Zenject;

public class LicensedPremiumMenuPage : AbstractSubscriptionsMenuPage<LicensedPremiumMenuPage>
{
    [Header("Onboarding")]
    public RawImage AdBackground;
    public GameObject OnboardingTrialAdPremium;
    public Text OnboardingText;
    public Text OnboardingCurrency;
    public Text OnboardingPrice;
    public Text OnboardingCycle;
    public Text OnboardingBillingDescription;
    public GameObject OnboardingBuyButton;
    public Text OnboardingBuyButtonText;

    [Header("Normal Ad")]
    public GameObject LessonTrialAds;
    public GameObject LeftTrialAd;
    public GameObject RightTrialAd;
    public GameObject LineTop;
    public GameObject SeeOtherPlansButton;
    public GameObject LaterButton;
    public Text LaterButtonText;
    public Sprite BlankBackground;

    [Header("Left Ad")]
    public Text LeftPremiumTypeLabel;
    public Text LeftPlanNameLabel;
    public Text LeftCurrencyLabel;
    public Text LeftPriceLabel;
    public GameObject LeftBuyButton;
    public Text LeftBuyButtonText;
    public Text LeftBillingDescription;
    public GameObject LeftBullets;
    public GameObject LeftLicensedBullets;
    public RawImage LeftBackground;

    [Header("Right Ad")]
    public Text RightPremiumTypeLabel;
    public Text RightPlanNameLabel;
    public Text RightCurrencyLabel;
    public Text RightPriceLabel;
    public GameObject RightBuyButton;
    public Text RightBuyButtonText;
    public Text RightBillingDescription;
    public GameObject RightBullets;
    public GameObject RightLicensedBullets;
    public RawImage RightBackground;

    private const string OnePageViewBackground = "Premium/Images/Artists-collage-landscape-darker.jpg";
    private const string TwoPageViewItemBackground = "Premium/Images/Artists-collage-portrait-darker.jpg";

    /// <summary>
    /// Static, so a new Show can dispose downloads still pending from an earlier instance before
    /// the new page is built.
    /// </summary>
    private static IDisposable imageRequestHandle;
    private fWQaNPB shopManager;

    /// <summary>
    /// Set by Show before the base page populates, because PopulateItems reads it to choose the
    /// layout.
    /// </summary>
    private LicensedPremiumMenuPage.Mode mode;
    /// <summary>
    /// Set in PopulateItems. It decides the trial wording and is forwarded to every Buy call.
    /// </summary>
    private bool freeTrial = false;
    private bool upgrade = false;
    private string instrumentLabel;
    private bool onePlanView = false;
    /// <summary>
    /// Only read in the non-trial, non-upgrade two-plan branch. Starting at true means that view
    /// opens on products 2 and 3.
    /// </summary>
    private bool showingOtherPlans = true;
    private System.Action<bool> callback;
    /// <summary>
    /// Set by FillLeftPlan and FillRightPlan, then read by the buy handlers, SetTwoPlansBackgrounds
    /// and ShowPaymentInfoPage.
    /// </summary>
    private ShopItem leftProduct;
    private ShopItem rightProduct;
    private ShopItem singleViewProduct;
    private List<ShopItem> products;
    private bool isUnlock;

    /// <summary>
    /// Disposes pending downloads first, then sets mode, isUnlock and callback before ShowInstance,
    /// because population reads them. ONBOARDING is passed on as a flag as well as stored.
    /// </summary>
    public static void Show(System.Action<bool> aCallback, AdContent beatSet = null, int? lessonIndex = null, int? adIndex = null, string source = null, LicensedPremiumMenuPage.Mode mode = LicensedPremiumMenuPage.Mode.DEFAULT)
    {
        if (imageRequestHandle != null)
        {
            imageRequestHandle.Dispose();
        }

        CreateInstance();
        Instance.mode = mode;
        Instance.isUnlock = mode == LicensedPremiumMenuPage.Mode.UNLOCK || mode == LicensedPremiumMenuPage.Mode.UNLOCK_FROM_MISSION;
        Instance.callback = aCallback;
        // The title stays hidden until PopulateItems succeeds and turns it back on.
        Instance.TitleLabel.gameObject.SetActive(false);
        Instance.ShowInstance(beatSet, mode == LicensedPremiumMenuPage.Mode.ONBOARDING, lessonIndex, adIndex, source);
    }

    [Inject]
    public void InjectDependencies(fWQaNPB aShopManager)
    {
        shopManager = aShopManager;
    }

    /// <summary>
    /// Returns true only when a subscription exists, its instrument matches the app's current one,
    /// the licensed-songs flag is on and that instrument's API string is among the configured
    /// licensed-content instruments.
    /// </summary>
    public static bool LicensedContentPlansSupported()
    {
        Profile currentProfile = SingletonBehaviour<ProfileManager>.Instance != null ? SingletonBehaviour<ProfileManager>.Instance.Current : null;
        string currentInstrumentApiString = null;
        string currentAppInstrumentApiString = ProfileManager.CurrentInstrument.ApiString();

        if (currentProfile == null || currentProfile.Subscription == null)
        {
            return false;
        }

        // An active subscription that is neither licensed nor upgradable has nothing to offer
        // here.
        if (!currentProfile.Subscription.LicensedContent && currentProfile.Subscription.IsSubscriptionActive() && !currentProfile.Subscription.IsUpgradableSubscription())
        {
            return false;
        }

        if (currentProfile != null)
        {
            // Without an active subscription both strings come from the app's instrument, so the
            // next check passes. With one, a subscription for another instrument returns false.
            currentInstrumentApiString = currentProfile.Subscription.IsSubscriptionActive() ?
                                         currentProfile.Subscription.SubscribedInstrument : currentAppInstrumentApiString;
        }
        else
        {
            currentInstrumentApiString = currentAppInstrumentApiString;
        }

        if (!currentAppInstrumentApiString.Equals(currentInstrumentApiString))
        {
            return false;
        }

        bool isLicensedSongs = VariableDeclarations.Retention.LicensedSongs.Value;

        if (isLicensedSongs)
        {
            // Only the dictionary's values are compared; its keys play no part.
            foreach (string instrument in VariableDeclarations.Revenue.LicensedContentInstruments.Value.Values)
            {
                if (currentInstrumentApiString.Equals(instrument))
                {
                    return true;
                }
            }
        }

        return false;
    }

    override protected bool PopulateItems()
    {
        // If the base page fails to populate, nothing on this page is filled in.
        if (!base.PopulateItems())
            return false;

        Instance.TitleLabel.gameObject.SetActive(true);

        Subscription subscription = ProfileManager.Instance.Current.Subscription;
        upgrade = subscription.IsUpgradableSubscription();
        // A trial is offered only to users who have never started one and are not upgrading.
        freeTrial = !subscription.FreeTrialStarted && !upgrade;
        instrumentLabel = ProfileManager.CurrentInstrument.DisplayString().ToLower();

        // All-instrument plans are dropped first, so every index used below refers to this filtered
        // list.
        products = shopManager.Products.FindAll(aProduct => { return !SubscriptionProductInfo.IsForAllInstruments(aProduct.ID); });
        if (isUnlock || upgrade)
        {
            // Unlock and upgrade flows keep only licensed plans, plus, when upgrading, the plan
            // the user already has.
            products = products.FindAll(aProduct => { return aProduct.Licensed || upgrade && aProduct.ID == subscription.Plan.Id; });
        }

        if (mode == LicensedPremiumMenuPage.Mode.UNLOCK_FROM_MISSION)
        {
            CloseButton.SetActive(false);
            LaterButton.SetActive(true);
            LaterButtonText.text = "Play a free song instead";
        }

        // For example, an upgrading unlock with three plans gets the two-plan view, while any
        // unlock by a non-upgrading user gets the single plan.
        onePlanView = ((mode == LicensedPremiumMenuPage.Mode.ONBOARDING) || (isUnlock && !upgrade) || (isUnlock && products.Count == 2));

        List<IObservable<Texture2D>> backgroundHandles = new List<IObservable<Texture2D>>();

        if (onePlanView)
        {
            backgroundHandles.AddRange(SetupOnePlanView());
        }
        else
        {
            backgroundHandles.AddRange(SetupTwoPlansView());
        }

        // The handle is what Show, ChangeSeenPlans and OnDestroy dispose to drop downloads that
        // have not finished.
        if (backgroundHandles.Count > 0)
            imageRequestHandle = Observable.WhenAll(backgroundHandles).Subscribe();

        OnboardingTrialAdPremium.SetActive(onePlanView);
        LessonTrialAds.SetActive(!onePlanView);

        return true;
    }

    /// <summary>
    /// Fills the single-plan layout from the first licensed yearly product in the filtered list and
    /// returns one download for the full-screen background.
    /// </summary>
    private List<IObservable<Texture2D>> SetupOnePlanView()
    {
        List<IObservable<Texture2D>> toReturn = new List<IObservable<Texture2D>>();

        LineTop.SetActive(false);
        TitleLabel.text = (isUnlock ? "Unlock all popular songs for " : "Start your 7-day free trial for ") + instrumentLabel;
        SeeOtherPlansButton.SetActive(false);

        singleViewProduct = products.Find(aProduct => { return aProduct.Licensed && SubscriptionProductInfo.IsYearly(aProduct.ID); });

        OnboardingText.text = upgrade ? "Learn your favorite songs by upgrading to Premium+ subscription" : "Learn popular songs without limits and distractions with Premium+";
        OnboardingCurrency.text = singleViewProduct.Currency;
        OnboardingPrice.text = singleViewProduct.MonthlyAmount.ToString();
        // With yearly-billed-monthly available the text describes monthly billing. Otherwise it
        // shows the total, e.g. currency "USD", total 120 and a yearly plan give "USD 120 charged
        // every year".
        if (YearlyMonthlyAvailable())
        {
            OnboardingBillingDescription.text = SubscriptionProductInfo.IsYearly(singleViewProduct.ID) ? "Yearly plan, paid monthly" : "Charged monthly, cancel anytime";
        }
        else
        {
            OnboardingBillingDescription.text = string.Format("{0} {1} charged every {2}", singleViewProduct.Currency, singleViewProduct.TotalAmount, SubscriptionProductInfo.IsYearly(singleViewProduct.ID) ? "year" : "month");
        }

        if (upgrade)
        {
            Subscription currentSubscription = ProfileManager.Instance.Current.Subscription;
            // An iOS subscription still on its free trial gets the plain Upgrade wording.
            var isFree = currentSubscription.OnFreeTrial && currentSubscription.SubscriptionType != Subscription.SubscriptionKind.IosSubscription;
            OnboardingBuyButtonText.text = isFree ? "Upgrade your free trial" : "Upgrade";
        }
        else
        {
            OnboardingBuyButtonText.text = freeTrial ? "Start your 7-day free trial" : "Select";
        }

        OnboardingCycle.text = freeTrial ? "/month after trial" : "/month";

        // With the fitter flag false, the image's height drives its width.
        toReturn.Add(SetupBackground(OnePageViewBackground, AdBackground, false, Screen.height));
        return toReturn;
    }

    /// <summary>
    /// Builds a download of the path appended to the CloudFront base URL. When a texture arrives,
    /// it is applied to the target only while this page still exists.
    /// </summary>
    IObservable<Texture2D> SetupBackground(string aBackgroundURL, RawImage target, bool aUseAspectFitter, float fixedHeight, bool useSmallResolution = false)
    {

        return HTTP.DownloadImage(new BasicRequest(ApiAddresses.CloudFrontBaseUrl + "/" + aBackgroundURL), null).Do(
            (texture) =>
            {
                // Unity's overloaded null check is false once the page is destroyed, so late
                // textures are ignored.
                if (this != null)
                {
                    OnTextureLoaded(texture, target, aUseAspectFitter, fixedHeight, useSmallResolution);
                }
            });
    }

    /// <summary>
    /// Shows the target at 75% opacity and sets the fitter's ratio from the texture. For example,
    /// 1920x1080 gives about 1.78. With the flag set, width drives height.
    /// </summary>
    private void OnTextureLoaded(Texture2D texture, RawImage target, bool aUseAspectFitter, float fixedHeight, bool useSmallResolution)
    {
        target.gameObject.SetActive(true);
        target.texture = texture;
        target.color = Colors.White;
        target.color = target.color.WithAlpha(0.75f);
        target.GetComponent<AspectRatioFitter>().aspectMode = aUseAspectFitter ? AspectRatioFitter.AspectMode.WidthControlsHeight : AspectRatioFitter.AspectMode.HeightControlsWidth;
        target.GetComponent<AspectRatioFitter>().aspectRatio = (float)(texture.width) / (float)texture.height;
    }

    /// <summary>
    /// Picks the left and right products by fixed positions in the filtered list. Non-upgrading
    /// users need at least four entries: a trial shows positions 1 and 3, otherwise
    /// showingOtherPlans switches between 2 and 3 and 0 and 1. Upgrades handle three or two
    /// entries, and any other count logs an error and hides both cards.
    /// </summary>
    private List<IObservable<Texture2D>> SetupTwoPlansView()
    {
        int numberOfPlansOnUpgrade = products.Count;
        if (!upgrade)
        {
            if (freeTrial)
            {
                TitleLabel.text = "Start your 7-day free trial for " + instrumentLabel;
                SeeOtherPlansButton.SetActive(false);
                FillLeftPlan(products[1]);
                FillRightPlan(products[3]);
            }
            else
            {
                SeeOtherPlansButton.SetActive(true);
                if (showingOtherPlans)
                {
                    TitleLabel.text = "Unlock all popular songs for " + instrumentLabel;
                    FillLeftPlan(products[2]);
                    FillRightPlan(products[3]);
                }
                else
                {
                    TitleLabel.text = "Get Premium for " + instrumentLabel;
                    FillLeftPlan(products[0]);
                    FillRightPlan(products[1]);
                }
            }
        }
        else if (upgrade && numberOfPlansOnUpgrade == 3)
        {
            TitleLabel.text = "Unlock all popular songs for guitar";
            SeeOtherPlansButton.SetActive(false);
            FillLeftPlan(products[1]);
            FillRightPlan(products[2]);
        }
        else if (upgrade && numberOfPlansOnUpgrade == 2)
        {
            Subscription currentSubscription = ProfileManager.Instance.Current.Subscription;
            TitleLabel.text = currentSubscription.LicensedContent ? "Save 50% with the yearly plan" : "Unlock all popular songs for " + instrumentLabel;
            SeeOtherPlansButton.SetActive(false);
            // isTrial false labels this card Current plan and hides its buy button.
            FillLeftPlan(products[0], false);
            FillRightPlan(products[1]);
        }
        else
        {
            Debug.LogError("unexpected number of upgrade elements: " + numberOfPlansOnUpgrade);
            // The card products keep whatever they held before, which is null on a first
            // population.
            LeftTrialAd.SetActive(false);
            RightTrialAd.SetActive(false);
        }
        return SetTwoPlansBackgrounds();
    }

    /// <summary>
    /// Downloads the portrait background only for cards holding a licensed product and hides the
    /// other backgrounds. The top line shows when both cards match, either both licensed or both
    /// not.
    /// </summary>
    private List<IObservable<Texture2D>> SetTwoPlansBackgrounds()
    {
        List<IObservable<Texture2D>> toReturn = new List<IObservable<Texture2D>>();
        bool leftLicensed = leftProduct != null && leftProduct.Licensed;
        bool rightLicensed = rightProduct != null && rightProduct.Licensed;

        if (leftLicensed)
        {
            // Integer division halves the width, e.g. 1081 becomes 540.
            toReturn.Add(SetupBackground(TwoPageViewItemBackground, LeftBackground, true, Screen.width / 2, true));
        }
        else
        {
            LeftBackground.gameObject.SetActive(false);
        }

        if (rightLicensed)
        {
            toReturn.Add(SetupBackground(TwoPageViewItemBackground, RightBackground, true, Screen.width / 2, true));
        }
        else
        {
            RightBackground.gameObject.SetActive(false);
        }

        LineTop.SetActive(rightLicensed == leftLicensed);

        return toReturn;
    }

    /// <summary>
    /// Records the product so LeftSubscribe and ShowPaymentInfoPage act on the card the user sees.
    /// </summary>
    private void FillLeftPlan(ShopItem aProduct, bool isTrial = true)
    {
        leftProduct = aProduct;
        Debug.Log("left " + leftProduct.ID);
        FillPlan(aProduct, LeftPremiumTypeLabel, LeftPlanNameLabel, LeftCurrencyLabel,
                LeftPriceLabel, LeftBuyButton, LeftBuyButtonText, LeftBillingDescription, LeftBullets, LeftLicensedBullets, isTrial);
    }

    private void FillRightPlan(ShopItem aProduct, bool isTrial = true)
    {
        rightProduct = aProduct;
        Debug.Log("right " + rightProduct.ID);
        FillPlan(aProduct, RightPremiumTypeLabel, RightPlanNameLabel, RightCurrencyLabel,
                 RightPriceLabel, RightBuyButton, RightBuyButtonText, RightBillingDescription, RightBullets, RightLicensedBullets, isTrial);
    }

    /// <summary>
    /// Writes one card from a product. Licensed products get gold Premium+ labelling and the
    /// licensed bullet list, and the others get the plain list.
    /// </summary>
    private void FillPlan(ShopItem aProduct, Text premiumTypeLabel, Text planNameLabel, Text currencyLabel, Text priceLabel, GameObject buyButton,
                          Text buyButtonText, Text billingDescription, GameObject bullets, GameObject licensedBullets, bool isTrial)
    {
        currencyLabel.text = aProduct.Currency;
        priceLabel.text = aProduct.MonthlyAmount.ToString();
        if (isTrial)
        {
            premiumTypeLabel.text = aProduct.Licensed ? "Premium+" : "Premium";
        }
        else
        {
            premiumTypeLabel.text = "Current plan";
        }
        premiumTypeLabel.color = aProduct.Licensed ? Colors.Badges.Gold : Colors.White;

        bullets.SetActive(!aProduct.Licensed);
        licensedBullets.SetActive(aProduct.Licensed);
        buyButton.SetActive(isTrial);

        if (freeTrial)
        {
            planNameLabel.text = "for " + instrumentLabel;
        }
        else
        {
            Subscription currentSubscription = ProfileManager.Instance.Current.Subscription;
            // Users upgrading from a yearly plan do not get the save 50% note.
            if (upgrade && SubscriptionProductInfo.IsYearly(currentSubscription.Plan.Id))
            {
                planNameLabel.text = SubscriptionProductInfo.IsYearly(aProduct.ID) ? "yearly plan" : "monthly plan";
            }
            else
            {
                planNameLabel.text = SubscriptionProductInfo.IsYearly(aProduct.ID) ? "yearly plan, save 50%!" : "monthly plan";
            }
        }

        if (upgrade)
        {
            buyButtonText.text = "Upgrade";
        }
        else
        {
            buyButtonText.text = freeTrial ? "Start free trial" : "Select";
        }
        
        if (YearlyMonthlyAvailable())
        {
            billingDescription.text = SubscriptionProductInfo.IsYearly(aProduct.ID) ? "Yearly plan, paid monthly" : "Charged monthly, cancel anytime";
        }
        else
        {
            billingDescription.text = string.Format("{0} {1} charged every {2}", aProduct.Currency, aProduct.TotalAmount, SubscriptionProductInfo.IsYearly(aProduct.ID) ? "year" : "month");
        }
    }

    /// <summary>
    /// Passes both cards' monthly amounts only in the trial two-plan view with yearly-monthly
    /// billing, using the left card's currency. The one-plan view passes its single amount with no
    /// second one. Every other case opens the generic page.
    /// </summary>
    public override void ShowPaymentInfoPage()
    {
        if (freeTrial && !onePlanView && YearlyMonthlyAvailable() && leftProduct != null && rightProduct != null)
        {
            PaymentDetailsPage.ShowSelectedPlan(leftProduct.MonthlyAmount, rightProduct.MonthlyAmount, leftProduct.Currency);
        }

        else if (onePlanView && YearlyMonthlyAvailable() && singleViewProduct != null)
        {
            float? leftMonthlyAmount = singleViewProduct.MonthlyAmount;
            float? rightMonthlyAmount = null;
            string currency = singleViewProduct.Currency;
            PaymentDetailsPage.ShowSelectedPlan(leftMonthlyAmount, rightMonthlyAmount, currency);
        }
        else
        {
            PaymentDetailsPage.Show();
        }
    }

    /// <summary>
    /// No success handler is passed, so the callback only gets true through CloseWithSuccessState.
    /// </summary>
    public void SinglePageSubscribe()
    {
        singleViewProduct.Buy(source, freeTrial, null, lessonIndex, adIndex, adContent != null ? adContent.AdId : null);
    }

    /// <summary>
    /// Forwards the ad context held by the base page. OnSuccess reports true to the callback.
    /// </summary>
    public void LeftSubscribe()
    {
        leftProduct.Buy(source, freeTrial, OnSuccess, lessonIndex, adIndex, adContent != null ? adContent.AdId : null);
    }

    public void RightSubscribe()
    {
        rightProduct.Buy(source, freeTrial, OnSuccess, lessonIndex, adIndex, adContent != null ? adContent.AdId : null);
    }

    /// <summary>
    /// Flips which pair is shown and rebuilds the two-plan view. The See other plans button is only
    /// active in the branch that reads the flag.
    /// </summary>
    public void ChangeSeenPlans()
    {
        if (imageRequestHandle != null)
        {
            imageRequestHandle.Dispose();
        }

        showingOtherPlans = !showingOtherPlans;
        SetupTwoPlansView();
    }

    /// <summary>
    /// Reports false. After a success, OnSuccess has cleared the callback, so no false follows a
    /// true.
    /// </summary>
    protected override void PerformCallbacks()
    {
        if (callback != null)
        {
            callback(false);
        }
    }

    /// <summary>
    /// Clearing after the call makes the success report happen at most once.
    /// </summary>
    private void OnSuccess()
    {
        if (callback != null)
        {
            callback(true);
            callback = null;
        }
    }

    /// <summary>
    /// A failure only hides the page, leaving the false report to the base page's callbacks.
    /// </summary>
    public static void CloseWithSuccessState(bool aIsSuccess)
    {
        if (Instance != null && aIsSuccess)
        {
            Instance.OnSuccess();
        }

        Hide();
    }

    /// <summary>
    /// True when the YearlyM revenue flag is on and the user is not already on a
    /// yearly-billed-monthly plan. A missing plan counts as not on one.
    /// </summary>
    private bool YearlyMonthlyAvailable()
    {
        Subscription currentSubscription = ProfileManager.Instance.Current.Subscription;
        bool isUserSubscribedToYearlyMonthly = currentSubscription.Plan != null && SubscriptionProductInfo.IsYearlyBilledMonthly(currentSubscription.Plan.Id);

        return VariableDeclarations.Revenue.YearlyM && !isUserSubscribedToYearlyMonthly;
    }

    override protected void OnDestroy()
    {
        // Static handle, so this also drops downloads started by this page's latest population.
        if (imageRequestHandle != null)
        {
            imageRequestHandle.Dispose();
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Both UNLOCK values set isUnlock. The mission variant also swaps the close button for the
    /// later button.
    /// </summary>
    public enum Mode
    {
        DEFAULT,
        ONBOARDING,
        UNLOCK,
        UNLOCK_FROM_MISSION
    }
}
