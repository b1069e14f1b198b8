/*
 * Subscription offer page that toggles between a single-instrument offer and an all-instruments
 * offer, optionally shown over an ad. Show opens the page and stores the close callback and the
 * ad. Populate then sets the labels, hides the content, and either fetches the in-app products or
 * fills in the prices at once. PopulateItems is also bound to ProductsUpdated and reveals the
 * content once products exist. Subscribing buys one of the first two products, depending on the
 * toggle. Static helpers decide from the profile and an experiment flag whether this page or an
 * upgrade notice should appear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WeeklyFreeTrialMenuPage : AnimatedMenuPage<WeeklyFreeTrialMenuPage>
{
    /// <summary>
    /// Bottom bar height in standard mode; ad mode uses the taller value below.
    /// </summary>
    private const int BottomBarStandardHeight = 150;
    private const int BottomBarHeightInAds = 195;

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

    /// <summary>
    /// Runs on Close unless the BlockAfterOnboarding experiment is on; in that case it is passed to
    /// the subscription call instead.
    /// </summary>
    private Action callback;
    private GameContent.Advertisement adContent;
    private bool showingAllInstruments;

    public static void Show(Action callback = null, GameContent.Advertisement adContent = null, bool isPostDayPass = false)
    {
        CreateInstance();
        Instance.ShowInstance(callback, adContent, isPostDayPass);
    }

    private void ShowInstance(Action callback, GameContent.Advertisement adContent, bool isPostDayPass)
    {
        Open();
        this.callback = callback;
        this.adContent = adContent;
        Populate();
        SetupAdMode(adContent != null, isPostDayPass);
        var properties = new Dictionary<string, string>();
        properties.Add("Shop Type", "Free Trial");
        PersonalTelemetry.LogEvent("Shop Entered", "Shop", string.Empty, properties);
    }

    public static void Hide()
    {
        if (Instance == null)
        {
            return;
        }

        Instance.Close();
    }

    protected override void Close()
    {
        base.Close();
        if (callback != null && !Experiments.BlockAfterOnboarding.IsEnabled)
        {
            callback();
        }
        // Unbinding here stops a closed page from repopulating when products update later.
        InAppPurchases.ProductsUpdated -= PopulateItems;
    }

    public override void OnBackPressed()
    {
        // Back is ignored while an ad is shown.
        if (adContent == null)
        {
            base.OnBackPressed();
        }
    }

    private void SetupAdMode(bool adContent, bool isPostDayPass)
    {
        if (adContent)
        {
            AdvertisementBackground.ShowAdContent(this.adContent, defaultAsVideo: false);
        }

        var layout = (RectTransform)BottomButtonsRoot.transform;
        layout.SetHeight(adContent ? BottomBarHeightInAds : BottomBarStandardHeight);
        // The close button appears only outside ad mode and only when the experiment is off.
        CloseButton.SetActive(!adContent && !Experiments.BlockAfterOnboarding.IsEnabled);

        LessonTimeCircle.SetActive(adContent && !isPostDayPass);
    }

    private void Populate()
    {
        SingleInstrumentLabel.text = InstrumentEx.DisplayString(ProfileManager.CurrentInstrument) + ":";
        // Labels describe the option the toggle switches to: while all instruments are shown, the
        // button offers the current instrument, and the other way round.
        InstrumentButtonLabel.text = showingAllInstruments
            ? "Get " + InstrumentEx.DisplayString(ProfileManager.CurrentInstrument).ToLower()
            : "Get all instruments";
        FullAccessBullet.text = showingAllInstruments
            ? "Full access to all instruments."
            : "Full access to " + InstrumentEx.DisplayString(ProfileManager.CurrentInstrument).ToLower() + ".";

        // Removing before adding keeps exactly one binding however often Populate runs.
        InAppPurchases.ProductsUpdated -= PopulateItems;
        InAppPurchases.ProductsUpdated += PopulateItems;

        LoadingIndicator.Show();
        SingleInstrumentRoot.SetActive(false);
        AllInstrumentsRoot.SetActive(false);
        MainContent.Hide();
        BottomButtonsRoot.Hide();
        LoadingFailed.Hide();

        // When products are missing, the content stays hidden behind the loading indicator until
        // ProductsUpdated calls PopulateItems.
        if (InAppPurchases.Products == null)
        {
            InAppPurchases.FetchProducts();
        }
        else
        {
            PopulateItems();
        }
    }

    private void PopulateItems()
    {
        var products = InAppPurchases.Products;
        if (products == null)
        {
            LoadingFailed.Show();
            return;
        }

        LoadingIndicator.Hide();
        MainContent.Show();
        BottomButtonsRoot.Show();

        // Prices are read from the first two entries, so the product list needs at least two.
        var allInstruments = products[0];
        WeeklyPriceSingleInstrument.text = allInstruments.MonthlyAmount + " " + allInstruments.Currency;

        var instrument = products[1];
        WeeklyPriceAllInstruments.text = instrument.MonthlyAmount + " " + instrument.Currency;

        SingleInstrumentRoot.SetActive(!showingAllInstruments);
        AllInstrumentsRoot.SetActive(showingAllInstruments);
    }

    public void OnToggleInstrumentsClicked()
    {
        showingAllInstruments = !showingAllInstruments;

        // On an active page the content fades out, is rebuilt once the animator reports Hidden,
        // and fades back in; StopAllCoroutines drops a reload still waiting from an earlier click.
        if (gameObject.activeSelf)
        {
            StopAllCoroutines();
            StartCoroutine(ReloadCoroutine());
        }
        else
        {
            Populate();
        }
    }

    private IEnumerator ReloadCoroutine()
    {
        ContentAnimator.Hide();
        while (ContentAnimator.AnimationState != AnimationState.Hidden)
        {
            yield return null;
        }

        Populate();
        ContentAnimator.Show();
    }

    public void OnSubscribeClicked()
    {
        // The callback goes to the purchase only when the experiment is on, the same case in which
        // Close skips it, so it is not run from both paths.
        Action instrumentsCallback = Experiments.BlockAfterOnboarding.IsEnabled ? callback : null;
        string adId = adContent != null ? adContent.AdId : null;
        if (showingAllInstruments)
        {
            // Index 1 serves the all-instruments toggle, and index 0 serves the single-instrument
            // one.
            InAppPurchases.Products[1].SubscribeMonthly(adId, false, instrumentsCallback);
        }
        else
        {
            InAppPurchases.Products[0].SubscribeMonthly(adId, false, instrumentsCallback);
        }
    }

    public static bool ShouldBeShownAfterInstrumentSection()
    {
        var profile = SingletonBehaviour<ProfileManager>.Instance.Current;
        // True for an unsubscribed profile that never had a free trial, and only while the
        // experiment is on.
        return Experiments.BlockAfterOnboarding.IsEnabled &&
               !profile.IsSubscribed() &&
               !profile.HadFreeTrial;
    }

    public static bool ShouldShowUpgradeInformation()
    {
        var profile = SingletonBehaviour<ProfileManager>.Instance.Current;
        return Experiments.BlockAfterOnboarding.IsEnabled &&
               profile.IsSubscribed() &&
               !profile.SubscribedToAllInstruments();
    }

    public static void ShowUpgradeInformation()
    {
        string instrument = SingletonBehaviour<ProfileManager>.Instance.Current.SubscribedInstrument;
        // The single button switches back to the subscribed instrument and, when that finishes,
        // moves on to the next auth screen.
        GenericChoicePopup.Show("Upgrade to All Instruments", "To get full access to all instruments, please go to your iTunes account on your Apple device and upgrade your Privaren subscription.",
            new[] { "Back to " + instrument }, _ =>
            {
                SingletonBehaviour<ProfileManager>.Instance.SwitchInstrument(InstrumentEx.Parse(instrument), () =>
                {
                    AuthStartUpMenuPage.ShowNextAuthScreen();
                });
            }, defaultToCross: false);
    }

    public void ShowPaymentInfoPage()
    {
        SimpleMenuPage<PaymentDetailsPage>.Show();
    }
}
