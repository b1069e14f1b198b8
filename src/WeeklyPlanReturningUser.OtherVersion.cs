/*
 * A popup that offers a returning user the renewal of a subscription for either one instrument or
 * all instruments. Open calls Init, which reads both prices from SubscriptionProducts.Products,
 * picks "all" when the profile is already subscribed to all, starts loading an ad background and
 * sets up the toggle views. ToggleInstruments flips the choice, and OnRenewSubscriptionClicked
 * buys the product at the index that matches it. ShouldBeShown is the static check for whether the
 * popup applies at all.
 */
using Phantom;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WeeklyPlanReturningUser : SimpleMenuPage<WeeklyPlanReturningUser>
{
    /// <summary>
    /// A reference canvas width used to work out canvas height from the screen's aspect: on a
    /// 1920x1080 screen the height is 1334*1080/1920 = 750.375.
    /// </summary>
    const int CanvasWidth = 1334;

    public Fader BottomButtons;
    public GameObject SingleInstrument;
    public GameObject AllInstruments;

    public Text SingleInstrumentLabel;
    public Text InstrumentButtonLabel;

    public Text SingleInstrumentPrice;
    public Text AllInstrumentsPrice;

    /// <summary>
    /// Init only ever sets this to true; in every other case it keeps the value from the last
    /// toggle on this instance.
    /// </summary>
    bool AllInstrumentsSelected = false;
    public RawImage BackgroundImage;

    protected override void Open()
    {
        base.Open();
        Instance.Init();
    }

    public void OnCloseClicked()
    {
        Close();
    }

    void SetupInstrumentsSelection()
    {
        SingleInstrument.SetActive(!AllInstrumentsSelected);
        AllInstruments.SetActive(AllInstrumentsSelected);
        SingleInstrumentLabel.text = ProfileManager.CurrentInstrument.DisplayString() + ":";
        // The button names the option that is not selected. With all instruments selected it reads
        // "Get " plus the current instrument's name in lowercase.
        InstrumentButtonLabel.text = AllInstrumentsSelected ? "Get " + ProfileManager.CurrentInstrument.DisplayString().ToLower() : "Get all instruments";
    }

    public void ToggleInstruments()
    {
        AllInstrumentsSelected = !AllInstrumentsSelected;
        SetupInstrumentsSelection();
    }

    public void Init()
    {
        BottomButtons.Show();

        List<Product> subscriptions = SubscriptionProducts.Products;
        // Index 0 is the single-instrument plan and index 1 the all-instruments plan, so the list
        // needs at least two entries. OnRenewSubscriptionClicked uses the same indices.
        var singleInstrument = subscriptions[0];
        // Amount and currency are joined with a space; for example 9.99 and "USD" give "9.99 USD".
        SingleInstrumentPrice.text = "" + singleInstrument.MonthlyAmount + " " + singleInstrument.Currency;

        var allInstruments = subscriptions[1];
        AllInstrumentsPrice.text = "" + allInstruments.MonthlyAmount + " " + allInstruments.Currency;

        if (ProfileManager.Instance.Current.SubscribedInstrument == "all")
        {
            AllInstrumentsSelected = true;
        }

        // The background loads in a coroutine, and the selection below is set up without waiting
        // for it.
        StartCoroutine(SetupBackground());

        SetupInstrumentsSelection();
    }

    public IEnumerator SetupBackground()
    {
        var adBackground = AdLessonController.Instance.adsManager.GetOnboardingAd();
        if (adBackground != null)
        {
            // Waits for the ad asset only if it is not loaded yet, because the texture is read
            // right after.
            if (!adBackground.CheckIfAssetLoaded())
                yield return CoroutineRunner.Instance.StartCoroutine(adBackground.LoadBackgroundAd());
            BackgroundImage.texture = adBackground.BgImageTexture;
            // Sizes the image from the texture's dimensions and the screen's size in canvas units.
            Vector2 size = AdvertisementBackground.GetFullScreenImageSize(adBackground.BgImageTexture.width, adBackground.BgImageTexture.height, CanvasWidth, (float)CanvasWidth * Screen.height / Screen.width);
            BackgroundImage.rectTransform.sizeDelta = size;
            // When there is no onboarding ad, the image is never activated.
            BackgroundImage.gameObject.SetActive(true);
        }
    }

    public void OnRenewSubscriptionClicked()
    {
        var label = "ReturningWeeklyUserPopUp";
        if (AllInstrumentsSelected)
        {
            SubscriptionProducts.Products[1].PurchaseWithNativeUI(label);
        }
        else
        {
            SubscriptionProducts.Products[0].PurchaseWithNativeUI(label);
        }
    }

    public static bool ShouldBeShown()
    {
        var currentProfile = ProfileManager.Instance.Current;
        // True only when the weekly plan is enabled, the profile has had a free trial and it lacks
        // all-access.
        return Constants.WeeklyPlan.IsEnabled && currentProfile.HadFreeTrial &&
          !currentProfile.HasAllAccess();
    }
}
