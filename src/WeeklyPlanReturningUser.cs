/*
 * Offers a renewal at single-instrument or all-instruments prices to users whose trial started but
 * who have no active premium. Opening calls Init. Init either hooks itself to ProductsUpdated and
 * calls shopManager.DXUXEMB(), or fills prices, preselects all instruments for "all" subscribers
 * and sets the background and selection. Close disposes a pending ad download subscription and
 * unhooks Init.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;

public class WeeklyPlanReturningUser : SimpleMenuPage<WeeklyPlanReturningUser>
{
    /// <summary>
    /// Reference canvas width. The background height is derived from it using the screen's aspect
    /// ratio.
    /// </summary>
    private const int CanvasWidth = 1334;

    public Fader BottomButtons;
    public GameObject SingleInstrument;
    public GameObject AllInstruments;
    public Text SingleInstrumentLabel;
    public Text InstrumentButtonLabel;
    public Text SingleInstrumentPrice;
    public Text AllInstrumentsPrice;
    public RawImage BackgroundImage;

    /// <summary>
    /// Init sets this for "all" subscribers and ToggleInstruments flips it. It picks both the
    /// visible view and the product bought.
    /// </summary>
    private bool allInstrumentsSelected;
    private IDisposable adContentSubscription;
    private fWQaNPB shopManager;

    [Inject]
    public void InjectDependencies(fWQaNPB manager)
    {
        shopManager = manager;
    }

    protected override void Open()
    {
        base.Open();
        Instance.Init();
    }

    public void OnCloseClicked()
    {
        Close();
    }

    protected override void Close()
    {
        Disposable.SafeDispose(ref adContentSubscription);
        shopManager.ProductsUpdated -= Init;
        base.Close();
    }

    private void SetupInstrumentsSelection()
    {
        SingleInstrument.SetActive(!allInstrumentsSelected);
        AllInstruments.SetActive(allInstrumentsSelected);
        SingleInstrumentLabel.text = ProfileManager.CurrentInstrument.DisplayString() + ":";
        InstrumentButtonLabel.text = allInstrumentsSelected ? "Get " + ProfileManager.CurrentInstrument.DisplayString().ToLower() : "Get all instruments";
    }

    public void ToggleInstruments()
    {
        allInstrumentsSelected = !allInstrumentsSelected;
        SetupInstrumentsSelection();
    }

    public void Init()
    {
        // If products are not loaded yet, a store fetch starts and ProductsUpdated calls Init
        // again, as on the weekly trial page.
        shopManager.ProductsUpdated -= Init;
        // Init has already unhooked itself above, so the handler is added at most once per pending
        // load and drops off when products arrive.
        if (shopManager.Products == null)
        {
            shopManager.ProductsUpdated += Init;
            shopManager.DXUXEMB();
            return;
        }

        BottomButtons.Show();
        // Index 0 is the single-instrument monthly product and index 2 the all-instruments one,
        // in the shop's order (monthly, yearly, monthly all, yearly all), as on the weekly trial
        // page; OnRenewSubscriptionClicked uses the same.
        var allProducts = shopManager.Products;

        var singleInstrumentPrice = allProducts[0];
        SingleInstrumentPrice.text = singleInstrumentPrice.MonthlyAmount + " " + singleInstrumentPrice.Currency;
        var allInstrumentsPrice = allProducts[2];
        AllInstrumentsPrice.text = allInstrumentsPrice.MonthlyAmount + " " + allInstrumentsPrice.Currency;

        // A subscription to "all" preselects the all-instruments view. Any other value keeps the
        // current selection.
        if (ProfileManager.Instance.Current.Subscription.SubscribedInstrument == "all")
        {
            allInstrumentsSelected = true;
        }
        SetupBackground();
        SetupInstrumentsSelection();
    }

    public void SetupBackground()
    {
        var ad = AdLessonController.Instance.adsManager.GetOnboardingAd();
        // Without an onboarding ad, the background image is left untouched.
        if (ad == null)
        {
            return;
        }

        if (ad.HaveAllAssetsBeenDownloaded())
        {
            FillAdBackground(ad);
        }
        else
        {
            // Otherwise the background fills when the download observable emits. Close disposes
            // this subscription.
            adContentSubscription = ad.OnIconTextureDownloaded()
                .Subscribe(FillAdBackground);
        }
    }

    private void FillAdBackground(AdContent adContent)
    {
        BackgroundImage.texture = adContent.BgImageTexture;
        // The height scales 1334 by the screen's height-to-width ratio: a 1920 by 1080 screen
        // gives 1334 * 1080 / 1920 = 750.375, and the float cast keeps the fraction.
        var imageSize = AdvertisementBackground.GetFullScreenImageSize(adContent.BgImageTexture.width, adContent.BgImageTexture.height, CanvasWidth, (float)CanvasWidth * Screen.height / Screen.width);
        BackgroundImage.rectTransform.sizeDelta = imageSize;
        BackgroundImage.gameObject.SetActive(true);
    }

    public void OnRenewSubscriptionClicked()
    {
        // Purchases here pass only a source label, with no completion callback or ad tracking
        // data.
        if (allInstrumentsSelected)
        {
            shopManager.Products[2].Buy("ReturningWeeklyUserPopUp");
        }
        else
        {
            shopManager.Products[0].Buy("ReturningWeeklyUserPopUp");
        }
    }

    public static bool ShouldBeShown()
    {
        var subscriptionStatus = ProfileManager.Instance.Current.Subscription;
        // True only while the WeeklyPlan toggle is on, the free trial has started and premium is
        // not active.
        return FeatureToggles.WeeklyPlan.IsEnabled
            && subscriptionStatus.FreeTrialStarted
            && !subscriptionStatus.IsPremiumActive();
    }
}
