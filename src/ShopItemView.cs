/*
 * Unity component that renders one ShopItem as a plan card. SetUI stores the item, then sets
 * instrument art, button text, the current-plan marker versus the buy button, the most-popular
 * highlight, the comment, the period label and the monthly price. A click either opens the other
 * plans or calls Buy with the source details last given to SetupSourceDetails, which are null
 * until that is called. The highlight enlarges the card's layout minimum size relative to a size
 * captured on first use.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ShopItemView : MonoBehaviour
{
	/// <summary>
	/// Added to the layout element's minimum width and height while the card is highlighted.
	/// </summary>
	private const int BackgroundSizeDeltaWidth = 40;
	private const int BackgroundSizeDeltaHeight = 25;

	public LayoutElement layoutElement;
	public GameObject guitarImage;
	public GameObject pianoImage;
	public GameObject ukuleleImage;
	public GameObject bassImage;
	public GameObject voiceImage;
	public GameObject allInstrumentsImage;
	public GameObject allInstrumentsImageWithVoice;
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

	/// <summary>
	/// When true the card links to the other plans instead of purchasing, and the "Save 50%"
	/// comment is suppressed.
	/// </summary>
	bool seePlans = false;
	/// <summary>
	/// Captured lazily by ResizeBackground; zero means not yet captured.
	/// </summary>
	float backgroundInitialWidth;
	float backgroundInitialHeight;
	string source;
	int? lessonIndex = null;
	int? adIndex = null;
	string adId = null;

	public ShopItem ShopItem { get; private set; }

    /// <summary>
    /// Ids are lowercased for the substring and yearly checks, but the current-plan check compares
    /// the raw ID. seePlans is set before SetButtonText and SetCommentText, which both read it.
    /// </summary>
    public virtual void SetUI(ShopItem item, bool showSeePlans = false, bool? forceMostPopular = null)
    {
        ShopItem = item;
        seePlans = showSeePlans;

        string premiumPlan = SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.PremiumPlan.ToLower();
        string itemId = item.ID.ToLower();
        bool forAllInstruments = itemId.Contains("all");
        bool isYearly = SubscriptionProductInfo.IsYearly(itemId);
        bool isCurrentPlan = fWQaNPB.CurrentPlanId == item.ID;

        SetInstrumentImage(forAllInstruments, premiumPlan);
        SetButtonText();

        currentPlanRoot.SetActive(isCurrentPlan);
        buttonRoot.SetActive(!isCurrentPlan);

        // An explicit forceMostPopular wins; otherwise a yearly card that is neither the current
        // plan nor a see-plans card is highlighted. Passing false suppresses the highlight on such
        // a card.
        SetMostPopular(forceMostPopular ?? (!isCurrentPlan && !showSeePlans && isYearly));

        SetCommentText(isCurrentPlan, forAllInstruments, isYearly);
        SetMonthsLabel(isYearly);

        // MonthlyAmount is already in whole units, so 4.5 is shown as "4.50".
        price.text = ShopItem.MonthlyAmount.ToString("0.00");
        currency.text = ShopItem.Currency;
    }

	/// <summary>
	/// An all-instruments item wins over an active subscription's plan, which wins over the
	/// profile's current instrument.
	/// </summary>
	void SetInstrumentImage(bool forAllInstruments, string premiumPlan)
	{
		if (forAllInstruments)
		{
			ShowAllInstruments();
		}
        else if(SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.IsSubscriptionActive())
		{
			ShowSubscribedInstrument(premiumPlan);
		}
		else
		{
			ShowCurrentInstrument();
		}
	}

	/// <summary>
	/// Each instrument is found by substring match in the lowercased premium plan, so several
	/// images can be shown at once.
	/// </summary>
	void ShowSubscribedInstrument(string premiumPlan)
	{
		bool hasGuitar = premiumPlan.Contains(InstrumentEx.ApiString(Instrument.Guitar));
		bool hasPiano = premiumPlan.Contains(InstrumentEx.ApiString(Instrument.Piano));
		bool hasUkulele = premiumPlan.Contains(InstrumentEx.ApiString(Instrument.Ukulele));
		bool hasBass = premiumPlan.Contains(InstrumentEx.ApiString(Instrument.Bass));
		bool hasVoice = premiumPlan.Contains(InstrumentEx.ApiString(Instrument.Voice));
		bool hasAll = premiumPlan.Contains("all");

		guitarImage.SetActive(hasGuitar);
		pianoImage.SetActive(hasPiano);
		ukuleleImage.SetActive(hasUkulele);
		bassImage.SetActive(hasBass);
		voiceImage.SetActive(hasVoice);

		// The with-voice art needs both voice access and a voice platform.
		if (VariableDeclarations.Voice.AllowAccess && PlatformDefines.VoicePlatforms)
		{
			allInstrumentsImageWithVoice.SetActive(hasAll);
		}
		else
		{
			allInstrumentsImage.SetActive(hasAll);
		}
	}

	/// <summary>
	/// Shows only the image of the current instrument and hides both all-instruments images.
	/// </summary>
	void ShowCurrentInstrument()
	{
		guitarImage.SetActive(ProfileManager.CurrentInstrument == Instrument.Guitar);
		pianoImage.SetActive(ProfileManager.CurrentInstrument == Instrument.Piano);
		ukuleleImage.SetActive(ProfileManager.CurrentInstrument == Instrument.Ukulele);
		bassImage.SetActive(ProfileManager.CurrentInstrument == Instrument.Bass);
		voiceImage.SetActive(ProfileManager.CurrentInstrument == Instrument.Voice);
		allInstrumentsImage.SetActive(false);
		allInstrumentsImageWithVoice.SetActive(false);
	}

	void ShowAllInstruments()
	{
		guitarImage.SetActive(false);
		pianoImage.SetActive(false);
		ukuleleImage.SetActive(false);
		bassImage.SetActive(false);
		voiceImage.SetActive(false);

		if (VariableDeclarations.Voice.AllowAccess && PlatformDefines.VoicePlatforms)
		{
			allInstrumentsImageWithVoice.SetActive(true);
		}
		else
		{
			allInstrumentsImage.SetActive(true);
		}
    }

	void SetButtonText()
	{
		if (seePlans)
        {
            buttonLabel.text = "See plans";
        }
        else if (SingletonBehaviour < ProfileManager >.Instance.Current.Subscription.IsSubscriptionActive())
		{
			buttonLabel.text = "Upgrade";
		}
		else
		{
			buttonLabel.text = "Select";
		}
	}

	protected virtual void SetMostPopular(bool isMostPopular)
	{
		mostPopular.SetActive(isMostPopular);

		ResizeBackground(isMostPopular);

		buttonImage.sprite = isMostPopular ? mostPopularButtonSprite : normalButtonSprite;
    }

	/// <summary>
	/// Checked in order: current plan, then all-instruments, then yearly outside see-plans mode;
	/// everything else gets no comment.
	/// </summary>
	protected virtual void SetCommentText(bool isCurrentPlan, bool forAllInstruments, bool isYearly)
	{
		if (isCurrentPlan)
		{
			priceComment.text = string.Empty;
		}
		else if (forAllInstruments)
		{
			priceComment.text = "Get all instruments";
		}
		else if (isYearly && !seePlans)
		{
			priceComment.text = "Save 50%";
		}
		else
		{
			priceComment.text = string.Empty;
		}
    }

	protected virtual void SetMonthsLabel(bool isYearly)
	{
		if (isYearly)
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
	/// Later calls reuse the captured size, so repeated enlarging does not grow the card further.
	/// With a captured 300 by 200, enlarging gives 340 by 225 and shrinking restores 300 by 200.
	/// </summary>
	public void ResizeBackground(bool enlarge)
	{
		if (backgroundInitialWidth <= 0)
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
	/// Purchases from the card never request a free trial and pass no completion callback.
	/// </summary>
	public void OnButtonClick()
	{
		if (seePlans)
		{
			ShopMenuPage.Instance.ShowOtherPlans();
		}
		else
		{
			ShopItem.Buy(source, false, null, lessonIndex, adIndex, adId);
		}
    }

	/// <summary>
	/// Kept until the next call; OnButtonClick passes them to Buy.
	/// </summary>
	public void SetupSourceDetails(string newSource, int? newLessonIndex, int? newAdIndex, string newAdId)
	{
		source = newSource;
		lessonIndex = newLessonIndex;
		adIndex = newAdIndex;
		adId = newAdId;
	}
}
