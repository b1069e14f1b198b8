/*
 * Shows the free-trial offer page with single-instrument and all-instruments plans, or hands off
 * to LicensedPremiumMenuPage when licensed plans are supported. Show creates the page, stores the
 * callback and sets the instruments label. Populate and PopulateItems fill labels and prices from
 * products at indices 1 and 3 of the shop manager's product list. The showingAllInstruments flag
 * picks which plan is visible and which product OnSubscribeClicked buys. Toggling it fades the
 * content out, repopulates it and fades it back in.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class FreeTrialMenuPage : AbstractSubscriptionsMenuPage<FreeTrialMenuPage>
{
    /// <summary>
    /// Filled with the total amount and currency, for example "billed yearly (119.99 USD)".
    /// </summary>
    private const string YearlyPriceFormat = "billed yearly ({0} {1})";

    /// <summary>
    /// This text has no placeholders, so string.Format leaves it unchanged and ignores the price
    /// arguments.
    /// </summary>
    private const string YearlyMonthlyPriceFormat = "Yearly plan billed monthly";

    private const string AllInstrumentsText = "Guitar, piano, ukulele and bass:";
    private const string AllInstrumentsTextForVoice = "Guitar, piano, ukulele, bass and voice:";

    [Header("Specific Elements")]
    public Text SingleInstrumentLabel;
    public Text MonthlyPriceSingleInstrument;
    public Text YearlyPriceSingleInstrument;
    public Text MonthlyPriceAllInstruments;
    public Text YearlyPriceAllInstruments;

    public Text InstrumentButtonLabel;

    public GameObject SingleInstrumentRoot;

    public Text AllInstrumentsLabel;
    public GameObject AllInstrumentsRoot;

    private bool showingAllInstruments = false;

    protected System.Action callback;

    private FreeTrial freeTrial;

    private fWQaNPB shopManager;

    [Zenject.InjectAttribute]
    public void Initialize(fWQaNPB shopManager, FreeTrial freeTrial)
    {
        this.shopManager = shopManager;
        this.freeTrial = freeTrial;
    }

    public static void Show(System.Action callback = null, AdContent content = null, bool showMonthlyOption = false, int? source = null, int? adIndex = null, string headline = null)
    {
        if (LicensedPremiumMenuPage.LicensedContentPlansSupported())
        {
            // The boolean passed back by the licensed page is dropped and the callback is called
            // with no arguments. showMonthlyOption picks ONBOARDING mode.
            LicensedPremiumMenuPage.Show(showedMonthlyPlan => callback?.Invoke(), content, source, adIndex, headline, showMonthlyOption ? LicensedPremiumMenuPage.Mode.ONBOARDING : LicensedPremiumMenuPage.Mode.DEFAULT);
        }
        else
        {
            CreateInstance();

            MenuPage<FreeTrialMenuPage>.Instance.callback = callback;
            MenuPage<FreeTrialMenuPage>.Instance.ShowInstance(content, showMonthlyOption, source, adIndex, headline);

            // Don't mention Voice for platforms without Voice access
            if (PlatformDefines.VoicePlatforms && VariableDeclarations.Voice.AllowAccess)
            {
                // Runs after ShowInstance, so this label text is set after the page has been
                // shown.
                MenuPage<FreeTrialMenuPage>.Instance.AllInstrumentsLabel.text =  AllInstrumentsTextForVoice;
            }
            else
            {
                MenuPage<FreeTrialMenuPage>.Instance.AllInstrumentsLabel.text = AllInstrumentsText;
            }
        }
    }

    protected override void SetupAdMode(bool inAdMode)
    {
        base.SetupAdMode(inAdMode);
        TitleLabel.color = inAdMode ? Colors.White : Colors.Green;
    }

    protected override void Populate()
    {
        // Both plan roots start hidden and only PopulateItems turns one on. If loading fails,
        // neither plan shows.
        SingleInstrumentRoot.SetActive(false);
        AllInstrumentsRoot.SetActive(false);

        base.Populate();

        SingleInstrumentLabel.text = ProfileManager.CurrentInstrument.DisplayString() + ":";

        // The button names the plan not on display. While showing all instruments it reads "Get "
        // plus the lowercased current instrument name.
        InstrumentButtonLabel.text = showingAllInstruments ? "Get " + ProfileManager.CurrentInstrument.DisplayString().ToLower() : "Get all instruments";
        // With a 7-day length this reads "Start 7-Day Free Premium Trial".
        TitleLabel.text = "Start " + FreeTrial.FreeTrialLength + "-Day Free Premium Trial";
        TitleLabel.fontStyle = FontStyle.Bold;
        YearlyPriceSingleInstrument.fontSize = 29;
        YearlyPriceAllInstruments.fontSize = 29;
    }

    protected override bool PopulateItems()
    {
        if (!base.PopulateItems())
        {
            return false;
        }

        var products = shopManager.Products;
        // Indices 1 and 3 are read below, so at least four products are needed. Three or fewer
        // shows the loading-failed page.
        if (products == null || products.Count <= 3)
        {
            LoadingFailed.Show();
            return false;
        }

        string pattern = VariableDeclarations.Revenue.YearlyM ? YearlyMonthlyPriceFormat : YearlyPriceFormat;

        var singleInstrumentProduct = products[1];
        MonthlyPriceSingleInstrument.text = singleInstrumentProduct.MonthlyAmount + " " + singleInstrumentProduct.Currency;
        YearlyPriceSingleInstrument.text = string.Format(pattern, singleInstrumentProduct.TotalAmount, singleInstrumentProduct.Currency);

        var allInstrumentsProduct = products[3];
        MonthlyPriceAllInstruments.text = allInstrumentsProduct.MonthlyAmount + " " + allInstrumentsProduct.Currency;
        YearlyPriceAllInstruments.text = string.Format(pattern, allInstrumentsProduct.TotalAmount, allInstrumentsProduct.Currency);

        // Exactly one plan root becomes active, matching the toggle.
        SingleInstrumentRoot.SetActive(!showingAllInstruments);
        AllInstrumentsRoot.SetActive(showingAllInstruments);

        return true;
    }

    public void OnToggleInstrumentsClicked()
    {
        showingAllInstruments = !showingAllInstruments;

        if (gameObject.activeSelf)
        {
            // Stops a reload already running, so two fades do not interleave.
            StopAllCoroutines();
            StartCoroutine(ReloadCoroutine());
        }
        else
        {
            // An inactive object cannot run coroutines, so the page repopulates immediately
            // without a fade.
            Populate();
        }
    }

    private IEnumerator ReloadCoroutine()
    {
        ContentAnimator.Hide();

        // Populates only after the fade-out has finished, so the label and price swap is not seen.
        while (ContentAnimator.AnimationState != FadeState.Out)
        {
            yield return null;
        }

        Populate();
        ContentAnimator.Show();
    }

    public void OnSubscribeClicked()
    {
        if (SingletonBehaviour<ProfileManager>.Instance.IsDummyProfile)
        {
            AnalyticsManager.LogScreenDummyProfilePromptOpen("Free Trial");
            // After the account is created, the callback runs this method again from the start.
            CreateAccountMenuPage.Show(() => OnSubscribeClicked());            
            return;
        }

		var ad = adContent != null ? adContent.AdId : null;

        if (showingAllInstruments)
        {
            // Product 3 is the all-instruments plan and product 1 the single-instrument plan, the
            // same indices PopulateItems shows.
            shopManager.Products[3].Buy(source, true, null, lessonIndex, adIndex, ad);
        }
        else
        {
            shopManager.Products[1].Buy(source, true, null, lessonIndex, adIndex, ad);
        }

        // Because the app does not get the same info as mobile, we have to cut the process here
        if (PlatformDefines.Standalone)
        {
            // This shows the waiting popup and listens for the subscription notification that
            // closes it.
            freeTrial.StartFreeTrial();
        }
    }

    public override void ShowPaymentInfoPage()
    {
        // Uses the same product choice as OnSubscribeClicked.
        var product = showingAllInstruments ? shopManager.Products[3] : shopManager.Products[1];
        PaymentDetailsPage.ShowSelectedPlan(product.MonthlyAmount, currency: product.Currency);
    }

    protected override void PerformCallbacks()
    {
        callback?.Invoke();
    }
}
