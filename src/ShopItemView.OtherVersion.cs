/*
 * Renders one shop card for a ShopProduct. SetUI stores the product and the see-plans mode,
 * derives flags from the product ID, and passes them to the helpers that set the instrument icons,
 * button label, current-plan marker, highlight, price comment and month count. The stored
 * see-plans mode also decides what OnButtonClick does. SetUI must run before OnButtonClick,
 * because ShopItem stays null until then. ResizeBackground remembers the layout's first minimum
 * size and sizes the card relative to it.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class ShopItemView : MonoBehaviour
{
    #region [Constants]
    /// <summary>
    /// Added to the cached minimum width when the card is highlighted as most popular;
    /// BackgroundSizeDeltaHeight does the same for height.
    /// </summary>
    private const int BackgroundSizeDeltaWidth = 40;

    private const int BackgroundSizeDeltaHeight = 25;
    #endregion

    #region [Inspector fields]
    public LayoutElement layoutElement;

    public GameObject guitarImage;

    public GameObject pianoImage;
    public GameObject ukuleleImage;
    public GameObject bassImage;

    public GameObject allInstrumentsImage;

    public Text month;

    public Text monthNumber;

    public Text price;

    public Text currency;

    public Text priceComment;

    public GameObject buttonRoot;

    public Image buttonImage;

    public Text buttonLabel;

    public Sprite normalButtonSprite;

    public Sprite mostPopularButtonSprite;

    public GameObject currentPlanRoot;

    public GameObject mostPopular;
    #endregion

    #region [Private variables]
    /// <summary>
    /// Set by SetUI and read by SetButtonText, SetCommentText and OnButtonClick.
    /// </summary>
    private bool seePlans = false;

    /// <summary>
    /// Stays zero until the first ResizeBackground call; a value of zero or less means the size has
    /// not been captured yet.
    /// </summary>
    private float backgroundInitialWidth;

    private float backgroundInitialHeight;
    #endregion

    public ShopProduct ShopItem { get; private set; }

    /// <summary>
    /// A non-null isMostPopular overrides the default highlight rule below; null lets the product
    /// decide.
    /// </summary>
    public virtual void SetUI(ShopProduct item, bool showSeePlans = false, bool? isMostPopular = null)
    {
        ShopItem = item;
        seePlans = showSeePlans;

        // The profile's premium plan is lowercased so the substring checks in
        // ShowSubscribedInstrument compare against a lowercase string.
        string instruments = SingletonBehaviour<ProfileManager>.Instance.Current.PremiumPlan.ToLower();

        // Any ID containing "all", in any case, counts as all-instruments.
        bool allInstruments = item.ID.ToLower().Contains("all");
        bool subscribedYearly = SubscriptionPlan.IsYearly(item.ID.ToLower());
        // Exact match against CurrentPlanId, which has a trailing "_eu" removed, so a product ID
        // "x" matches a profile plan "x_eu".
        bool subscribedToCurrentPlan = ShopManager.CurrentPlanId == item.ID;

        SetInstrumentImage(allInstruments, instruments);

        SetButtonText();

        // The current-plan marker and the purchase button are mutually exclusive.
        currentPlanRoot.SetActive(subscribedToCurrentPlan);

        buttonRoot.SetActive(!subscribedToCurrentPlan);

        if (isMostPopular.HasValue)
        {
            SetMostPopular(isMostPopular.Value);
        }
        else
        {
            // By default only yearly plans are highlighted, and only when they are not the current
            // plan and not in see-plans mode. Example: a yearly product, not current, with
            // showSeePlans false, is highlighted.
            SetMostPopular(!subscribedToCurrentPlan && !showSeePlans && subscribedYearly);
        }

        SetCommentText(subscribedToCurrentPlan, allInstruments, subscribedYearly);

        SetMonthsLabel(subscribedYearly);

        // MonthlyAmount was already divided by 100 on deserialization, and "0.00" always gives two
        // decimals (for example 9.99). The decimal separator follows the current culture.
        price.text = ShopItem.MonthlyAmount.ToString("0.00");
        currency.text = ShopItem.Currency;
    }

    /// <summary>
    /// Precedence: an all-instruments product, then a non-premium user's current instrument, then
    /// the instruments in the premium plan.
    /// </summary>
    private void SetInstrumentImage(bool allInstruments, string premiumPlan)
    {
        if (allInstruments)
        {
            ShowAllInstruments();
        }
        else if (!SingletonBehaviour<ProfileManager>.Instance.Current.IsPremium())
        {
            ShowCurrentInstrument();
        }
        else
        {
            ShowSubscribedInstrument(premiumPlan);
        }
    }

    /// <summary>
    /// Each icon is toggled on its own substring match, so a plan naming several instruments shows
    /// several icons, and a plan naming none shows none.
    /// </summary>
    private void ShowSubscribedInstrument(string premiumPlan)
    {
        bool isGuitar = premiumPlan.Contains(Instrument.Guitar.ApiString());
        bool isUkulele = premiumPlan.Contains(Instrument.Ukulele.ApiString());
        bool isBass = premiumPlan.Contains(Instrument.Bass.ApiString());
        bool isPiano = premiumPlan.Contains(Instrument.Piano.ApiString());

        bool all = premiumPlan.Contains("all");

        guitarImage.SetActive(isGuitar);
        pianoImage.SetActive(isPiano);
        ukuleleImage.SetActive(isUkulele);
        bassImage.SetActive(isBass);
        allInstrumentsImage.SetActive(all);
    }

    private void ShowCurrentInstrument()
    {
        guitarImage.SetActive(ProfileManager.CurrentInstrument == Instrument.Guitar);
        pianoImage.SetActive(ProfileManager.CurrentInstrument == Instrument.Piano);
        ukuleleImage.SetActive(ProfileManager.CurrentInstrument == Instrument.Ukulele);
        bassImage.SetActive(ProfileManager.CurrentInstrument == Instrument.Bass);
        allInstrumentsImage.SetActive(false);
    }

    private void ShowAllInstruments()
    {
        guitarImage.SetActive(false);
        pianoImage.SetActive(false);
        ukuleleImage.SetActive(false);
        bassImage.SetActive(false);
        allInstrumentsImage.SetActive(true);
    }

    /// <summary>
    /// Uses the same see-plans-first order as OnButtonClick, so the label matches the action.
    /// </summary>
    private void SetButtonText()
    {
        if (seePlans)
        {
            buttonLabel.text = "See plans";
        }
        else if (!SingletonBehaviour<ProfileManager>.Instance.Current.IsPremium())
        {
            buttonLabel.text = "Select";
        }
        else
        {
            buttonLabel.text = "Upgrade";
        }
    }

    protected virtual void SetMostPopular(bool isMostPopular)
    {
        mostPopular.SetActive(isMostPopular);

        ResizeBackground(isMostPopular);

        buttonImage.sprite = isMostPopular ? mostPopularButtonSprite : normalButtonSprite;
    }

    /// <summary>
    /// The current plan gets no comment, even if it covers all instruments. "Save 50%" appears only
    /// for yearly plans outside see-plans mode.
    /// </summary>
    protected virtual void SetCommentText(bool isCurrentPlan, bool allInstruments, bool yearly)
    {
        if (isCurrentPlan)
        {
            priceComment.text = String.Empty;
        }
        else if (allInstruments)
        {
            priceComment.text = "Get all instruments";
        }
        else if (yearly && !seePlans)
        {
            priceComment.text = "Save 50%";
        }
        else
        {
            priceComment.text = String.Empty;
        }
    }

    protected virtual void SetMonthsLabel(bool yearly)
    {
        if (yearly)
        {
            monthNumber.text = "12";
            month.text = "months";
        }
        else
        {
            monthNumber.text = "1";
            month.text = "month";
        }
    }

    /// <summary>
    /// The size is captured only while the cached width is not positive. After that, every call
    /// sizes the card relative to the first values, so toggling does not accumulate. Example:
    /// 300x200 becomes 340x225 when enlarged, then returns to 300x200.
    /// </summary>
    public void ResizeBackground(bool enlarge)
    {
        if (this.backgroundInitialWidth <= 0)
        {
            backgroundInitialWidth = layoutElement.minWidth;
            backgroundInitialHeight = layoutElement.minHeight;
        }

        if (enlarge)
        {
            layoutElement.minWidth = backgroundInitialWidth + BackgroundSizeDeltaWidth;
            layoutElement.minHeight = backgroundInitialHeight + BackgroundSizeDeltaHeight;
        }
        else
        {
            layoutElement.minWidth = backgroundInitialWidth;
            layoutElement.minHeight = backgroundInitialHeight;
        }
    }

    /// <summary>
    /// In see-plans mode the button opens the other plans on ShopMenuPage. Otherwise it purchases
    /// ShopItem with default arguments: no source and not onboarding.
    /// </summary>
    public void OnButtonClick()
    {
        if (seePlans)
        {
            MenuPage<ShopMenuPage>.Instance.ShowOtherPlans();
        }
        else
        {
            ShopItem.Purchase();
        }
    }

}
