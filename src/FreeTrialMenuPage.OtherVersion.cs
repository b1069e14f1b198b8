/*
 * Shows the free-trial subscription offer with prices for a single instrument and for all
 * instruments, in either a normal or an advertisement layout. Show opens the page, fills it and
 * then sets the layout, which reads the billing button state that filling has just set. Prices
 * come from PurchaseObserver: filling uses the loaded products, or requests them and waits for
 * ProductsUpdated, which stays subscribed until Close. Subscribing buys the product whose prices
 * are displayed and, on standalone builds, hands off to the waiting dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Json = JsonFx.Json.JsonReader;

/// <summary>
/// Used to display different variants of subscription purchase popups.
/// </summary>
public class FreeTrialMenuPage : AnimatedMenuPage<FreeTrialMenuPage> {
    public Text TitleLabel;

    public Text SingleInstrumentLabel;
    public Text MonthlyPriceSingleInstrument;
    public Text YearlyPriceSingleInstrument;
    public Text MonthlyPriceAllInstruments;
    public Text YearlyPriceAllInstruments;
    public Text InstrumentButtonLabel;

    public GameObject SingleInstrumentRoot;
    public GameObject AllInstrumentsRoot;

    public Fader LoadingIndicator;
    public Fader LoadingFailed;

    public Fader MainContent;
    public Fader BottomButtonsRoot;

    public GameObject CloseButton;
    public GameObject LessonTimeCircle;
    public GameObject BillingDetailsButton;

    public AdvertisementBackground AdvertisementBackground;

    private const string YearlyPriceFormat = "billed yearly ({0} {1})";
    private const int BottomBarStandardHeight = 150;
    private const int BottomBarHeightInAds = 195;

    private System.Action callback;
    private AdContent adContent;

    private bool showingAllInstruments;

    public static void Show(System.Action callback = null, AdContent content = null, bool showLessonTime = false) {
        // premium purchase page
        CreateInstance();
        Instance.ShowInstance(callback, content, showLessonTime);
    }

    private void ShowInstance(System.Action callback, AdContent content, bool showLessonTime) {
        Open();
        this.callback = callback;
        adContent = content;
        Populate();


        SetupAdMode(content != null, showLessonTime);

        // analytics
        var context = new Dictionary<string, string>();
        context.Add("Shop Type", "Free Trial");
        AnalyticsTracker.TrackNavigationEvent("Shop Entered", "Shop", string.Empty, context, true, true);
    }

    public static void Hide() {
        if (Instance == null) {
            return;
        }

        Instance.Close();
    }

    /// <summary>
    /// The callback runs after the base close. The product listener is removed here so that a
    /// closed page is not refilled.
    /// </summary>
    protected override void Close() {
        base.Close();

        if (callback != null) {
            callback();
        }

        PurchaseObserver.ProductsUpdated -= PopulateItems;
    }

    public override void OnBackPressed() {
        // In advertisement mode back presses are ignored, matching the hidden close button.
        if (adContent == null) {
            base.OnBackPressed();
        }
    }

    private void SetupAdMode(bool isAdMode, bool showLessonTime) {
        if (isAdMode) {
            AdvertisementBackground.ShowAdContent(adContent);
        }
        else {
            BillingDetailsButton.GetComponent<RectTransform>().SetAnchorAndPositionFrom(0f);
        }

        RectTransform buttonRoot = (RectTransform)BottomButtonsRoot.transform;
        // After Populate, BillingDetailsButton is active only on iOS, so this relies on Populate
        // running first. For example, an iOS page without ads gets 195 units and other platforms
        // get 150.
        bool hasBillingDetailsButton = isAdMode || BillingDetailsButton.activeSelf;
        buttonRoot.SetHeightFrom(hasBillingDetailsButton ? BottomBarHeightInAds : BottomBarStandardHeight);

        CloseButton.SetActive(!isAdMode);
        // The lesson time circle appears only in advertisement mode and only when showLessonTime
        // is false.
        LessonTimeCircle.SetActive(isAdMode && !showLessonTime);

        TitleLabel.color = (isAdMode) ? ColorProvider.White : ColorProvider.Green;
    }


    private void Populate() {
        SingleInstrumentLabel.text = ProfileManager.CurrentInstrument.DisplayString() + ":";
        // The toggle button names the view that is not currently shown.
        InstrumentButtonLabel.text = showingAllInstruments
            ? "Get " + ProfileManager.CurrentInstrument.DisplayString().ToLower()
            : "Get all instruments";
        TitleLabel.text = "Try Premium FREE for " + FakeStore.FreeTrialPeriod();
        
        // Removing the handler before adding it keeps repeated Populate calls from registering
        // PopulateItems more than once.
        PurchaseObserver.ProductsUpdated -= PopulateItems;
        PurchaseObserver.ProductsUpdated += PopulateItems;

        LoadingIndicator.Show();

        SingleInstrumentRoot.SetActive(false);
        AllInstrumentsRoot.SetActive(false);
        MainContent.Hide();
        BottomButtonsRoot.Hide();
        LoadingFailed.Hide();

        BillingDetailsButton.SetActive(PlatformDefines.IOS);
        
        // Without products, a request is made and PopulateItems runs when ProductsUpdated fires;
        // otherwise the page fills at once.
        if (PurchaseObserver.Products == null) {
            PurchaseObserver.RequestProductsInfo();
        }
        else {
            PopulateItems();
        }
    }

    private void PopulateItems() {
        List<PurchaseItem> products = PurchaseObserver.Products;
        if (products == null) {
            // The content stays hidden and the failure notice is shown.
            LoadingFailed.Show();
            return;
        }

        LoadingIndicator.Hide();
        MainContent.Show();
        BottomButtonsRoot.Show();

        // Index 1 supplies the single-instrument prices and index 3 the all-instruments prices,
        // matching the items bought in OnSubscribeClicked. For a total of 59.99 in USD, the yearly
        // line reads "billed yearly (59.99 USD)".
        PurchaseItem singleYearlyItem = products[1];
        MonthlyPriceSingleInstrument.text = singleYearlyItem.MonthlyAmount + " " + singleYearlyItem.Currency;
        YearlyPriceSingleInstrument.text = string.Format(YearlyPriceFormat,
                                                          singleYearlyItem.TotalAmount,
                                                          singleYearlyItem.Currency);

        PurchaseItem allYearlyItem = products[3];
        MonthlyPriceAllInstruments.text = allYearlyItem.MonthlyAmount + " " + allYearlyItem.Currency;
        YearlyPriceAllInstruments.text = string.Format(YearlyPriceFormat,
                                                        allYearlyItem.TotalAmount,
                                                        allYearlyItem.Currency);


        SingleInstrumentRoot.SetActive(!showingAllInstruments);
        AllInstrumentsRoot.SetActive(showingAllInstruments);
    }

    public void OnToggleInstrumentsClicked() {
        showingAllInstruments = !showingAllInstruments;
        // An active page fades out, refills and fades back in. An inactive page is refilled
        // directly, since coroutines need an active object.
        if (gameObject.activeSelf) {
            // Make a nice animation
            StopAllCoroutines();
            StartCoroutine(ReloadCoroutine());
        }
        else {
            Populate();
        }
    }

    private IEnumerator ReloadCoroutine() {
        yield return ContentAnimator.HideCoroutine();

        // Waits until the animator is fully hidden before repopulating, so the swap is not
        // visible.
        while (ContentAnimator.AnimationState != Fader.State.AlwaysHidden) {
            yield return null;
        }

        Populate();
        yield return ContentAnimator.ShowCoroutine();
    }

    public void OnSubscribeClicked() {
        // The ad id, when present, is passed along with the purchase; it is null outside
        // advertisement mode.
        string productId = adContent != null ? adContent.AdId : null;
        if (showingAllInstruments) {
            PurchaseObserver.Products[3].OnTouch(productId, true);
        }
        else {
            PurchaseObserver.Products[1].OnTouch(productId, true);
        }

        if (PlatformDefines.Standalone) {
            // Passing Close makes the page close once the waiting popup is answered.
            FakeStore.ContinueDialog(Close);
        }
    }

    public void ShowPaymentInfoPage() {
        SimpleMenuPage<PaymentDetailsPage>.Show();
    }
}
