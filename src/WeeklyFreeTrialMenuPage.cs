/*
 * Runs a subscription offer page that switches between a single-instrument price and an
 * all-instruments price. Show opens the page, stores the callback, ad and tracking context, fills
 * the page and logs a shop entry event. Populate shows a loading state, then either requests
 * products or fills prices at once. PopulateItems stays hooked to ProductsUpdated until Close. The
 * BlockAfterOnboarding toggle decides whether the stored callback runs on close or after a
 * purchase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;

public class WeeklyFreeTrialMenuPage : AnimatedMenuPage<WeeklyFreeTrialMenuPage>
{
    /// <summary>
    /// SetupAdMode uses 195 when an ad is shown and 150 otherwise.
    /// </summary>
    private const int BottomBarStandardHeight = 150;
    private const int BottomBarHeightInAds = 195;

    #region sources
    public const string OnboardingHardPaywallSource = "OnboardingHardPaywall";
    #endregion

    public Text SingleInstrumentLabel;
    public Text WeeklyPriceSingleInstrument;
    public Text WeeklyPriceAllInstruments;
    public Text InstrumentButtonLabel;

    public GameObject SingleInstrumentRoot;
    public GameObject AllInstrumentsRoot;
    public Fader LoadingIndicator;
    public Fader LoadingFailed;
    public Fader MainContent;
    public Fader BottomButtonsRoot;
    public GameObject CloseButton;
    public GameObject LessonTimeCircle;
    public Text FullAccessBullet;
    public AdvertisementBackground AdvertisementBackground;

    private System.Action callback;
    private AdContent adContent;
    private bool showingAllInstruments;
    private bool onboardingMode;
    /// <summary>
    /// lessonIndex, adIndex and source are only passed on to the tracking data and the purchases.
    /// </summary>
    private int? lessonIndex;
    private int? adIndex;
    private string source;
    private fWQaNPB shopManager;

    [Inject]
    public void InjectDependencies(fWQaNPB manager)
    {
        shopManager = manager;
    }
    
    public static void Show(System.Action callback = null, AdContent ad = null, bool onboardingMode = false, int? lessonIndex = null, int? adIndex = null, string source = null)
    {
        CreateInstance();
        Instance.ShowInstance(callback, ad, onboardingMode, lessonIndex, adIndex, source);
    }

    /// <summary>
    /// Open runs first. The fields are then stored before Populate and SetupAdMode, which read
    /// adContent and onboardingMode.
    /// </summary>
    private void ShowInstance(System.Action callback, AdContent ad, bool onboardingMode, int? lessonIndex, int? adIndex, string source)
    {
        Open();
        this.onboardingMode = onboardingMode;
        this.lessonIndex = lessonIndex;
        this.adIndex = adIndex;
        this.source = source;

        this.callback = callback;
        this.adContent = ad;

        Populate();
        SetupAdMode(ad != null);
        var data = new Dictionary<string, object>()
        {
            { "Shop Type", "Weekly Free Trial" }
        };

        ShopMenuPage<ShopMenuPage>.AddTrackingData(data, source, lessonIndex, adIndex, ad?.AdId);
        Analytics.TrackEvent("Shop Entered", data);
    }

    public static void Hide(System.Action callback = null)
    {
        if (Instance == null) return;
        Instance.Close(callback);
    }

    public override void OnBackPressed()
    {
        if (adContent == null)
        {
            base.OnBackPressed();
        }
    }

    public void OnLaterOnOrDismissPressed()
    {
        Close();
    }

    protected void Close(System.Action callback)
    {
        // A null callback keeps the one stored by Show, so Hide() with no arguments still leads to
        // it on close.
        if (callback != null)
        {
            this.callback = callback;
        }

        Close();
    }

    protected override void Close()
    {
        // The page closes, and the callback runs, only once the push prompt observable emits. With
        // BlockAfterOnboarding on, the callback is skipped here because OnSubscribeClicked gives
        // it to the purchase as onComplete instead.
        PushNotificationsManager.TryPromptPushNotifications(PushPermissionType.FreePlaytimeReminder, PushPermissionSource.PremiumAd, false).Subscribe(_ =>
        {
            base.Close();
            if (callback != null && !FeatureToggles.BlockAfterOnboarding.IsEnabled)
            {
                callback();
            }
        });

        // The handler is removed at once, before the prompt finishes, so later product updates no
        // longer refill the page.
        shopManager.ProductsUpdated -= PopulateItems;
    }

    private void SetupAdMode(bool adMode)
    {
        if (adMode)
        {
            AdvertisementBackground.ShowAdContent(adContent);
        }

        var bottomRectTransform = (RectTransform) BottomButtonsRoot.transform;
        bottomRectTransform.SetHeight(adMode ? BottomBarHeightInAds : BottomBarStandardHeight);
        CloseButton.SetActive(!adMode && !FeatureToggles.BlockAfterOnboarding.IsEnabled);
        LessonTimeCircle.SetActive(adMode && !onboardingMode);
    }

    private void Populate()
    {
        SingleInstrumentLabel.text = ProfileManager.CurrentInstrument.DisplayString() + ":";
        // The button names the option not on screen: while all instruments are shown it offers the
        // current instrument alone, and the reverse.
        InstrumentButtonLabel.text = showingAllInstruments ? "Get " + ProfileManager.CurrentInstrument.DisplayString().ToLower() : "Get all instruments";
        FullAccessBullet.text = showingAllInstruments ? "Full access to all instruments." : "Full access to " + ProfileManager.CurrentInstrument.DisplayString().ToLower() + ".";

        // Removing before adding keeps a single PopulateItems handler even though Populate runs
        // again on each toggle.
        shopManager.ProductsUpdated -= PopulateItems;
        shopManager.ProductsUpdated += PopulateItems;

        LoadingIndicator.Show();
        SingleInstrumentRoot.SetActive(false);
        AllInstrumentsRoot.SetActive(false);
        MainContent.Hide();
        BottomButtonsRoot.Hide();
        LoadingFailed.Hide();

        // With no products yet, shopManager.DXUXEMB() is called and PopulateItems waits for
        // ProductsUpdated. Existing products fill the page right away.
        if (shopManager.Products == null)
        {
            shopManager.DXUXEMB();
        }
        else
        {
            PopulateItems();
        }
    }

    private void PopulateItems()
    {
        var allProducts = shopManager.Products;
        // If products are still null when PopulateItems runs, the failure fader is shown and
        // everything else stays as Populate left it.
        if (allProducts == null)
        {
            LoadingFailed.Show();
            return;
        }

        LoadingIndicator.Hide();
        if (MainContent != null) MainContent.Show();
        BottomButtonsRoot.Show();

        // Index 0 is the single-instrument monthly product and index 2 the all-instruments one,
        // in the shop's order (monthly, yearly, monthly all, yearly all); OnSubscribeClicked uses
        // the same.
        var priceSingleInstrument = allProducts[0];
        // The price text is the amount, a space and the currency: for example 9.99 and USD give
        // "9.99 USD".
        WeeklyPriceSingleInstrument.text = priceSingleInstrument.MonthlyAmount + " " + priceSingleInstrument.Currency;
        var priceAllInstruments = allProducts[2];
        WeeklyPriceAllInstruments.text = priceAllInstruments.MonthlyAmount + " " + priceAllInstruments.Currency;

        SingleInstrumentRoot.SetActive(!showingAllInstruments);
        AllInstrumentsRoot.SetActive(showingAllInstruments);
    }

    public void OnToggleInstrumentsClicked()
    {
        showingAllInstruments = !showingAllInstruments;
        if (gameObject.activeSelf)
        {
            // Stopping running coroutines stops a quick second toggle from overlapping an
            // unfinished reload.
            StopAllCoroutines();
            StartCoroutine(ReloadCoroutine());
        }
        else
        {
            Populate();
        }
    }

    IEnumerator ReloadCoroutine()
    {
        ContentAnimator.Hide();
        // Checks once per frame until the animator reports a full fade-out, so Populate never
        // swaps content that is still visible.
        while (ContentAnimator.AnimationState != FadeState.Out)
        {
            yield return null;
        }

        Populate();
        ContentAnimator.Show();
    }

    public void OnSubscribeClicked()
    {
        // The callback goes to the purchase only under BlockAfterOnboarding, the case in which
        // Close skips it. Otherwise onComplete is null.
        var unblockCallback = FeatureToggles.BlockAfterOnboarding.IsEnabled ? callback : null;
        var adId = adContent != null ? adContent.AdId : null;

        if (showingAllInstruments)
        {
            shopManager.Products[2].Buy(source, onComplete: unblockCallback, lessonIndex: lessonIndex, adIndex: adIndex, adId: adId);
        }
        else
        {
            shopManager.Products[0].Buy(source, onComplete: unblockCallback, lessonIndex: lessonIndex, adIndex: adIndex, adId: adId);
        }
    }

    public static bool ShouldBeShownAfterInstrumentSection()
    {
        var subscriptionStatus = ProfileManager.Instance.Current.Subscription;
        // True only while BlockAfterOnboarding is on and the user has neither active premium nor a
        // started free trial.
        return FeatureToggles.BlockAfterOnboarding.IsEnabled
            && !subscriptionStatus.IsPremiumActive()
            && !subscriptionStatus.FreeTrialStarted;
    }

    public static bool ShouldShowUpgradeInformation()
    {
        var profile = ProfileManager.Instance.Current;
        // Covers premium users without all instruments, and only while BlockAfterOnboarding is on.
        return FeatureToggles.BlockAfterOnboarding.IsEnabled
            && profile.Subscription.IsPremiumActive()
            && !profile.Subscription.HasAllInstruments();
    }

    public static void ShowUpgradeInformation()
    {
        var currentInstrument = ProfileManager.Instance.Current.Subscription.SubscribedInstrument;
        // The popup's single button switches back to the subscribed instrument, then continues to
        // the next auth screen.
        GenericChoicePopup.Show(
                    "Upgrade to All Instruments", 
                    "To get full access to all instruments, please go to your iTunes account on your Apple device and upgrade your Privaren subscription.",
                    new[] { "Back to " + currentInstrument },
                    (_) => ProfileManager.Instance.SwitchInstrument(InstrumentEx.Parse(currentInstrument), AuthStartUpMenuPage.ShowNextAuthScreen)
                );
    }

    public void ShowPaymentInfoPage()
    {
        PaymentDetailsPage.Show();
    }
}
