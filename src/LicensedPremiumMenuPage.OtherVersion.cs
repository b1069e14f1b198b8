/*
 * Builds the premium offer page as either a single licensed-plan layout or a two-plan side-by-side
 * layout. Show creates the page and records the mode and callback. PopulateItems then reads the
 * user's subscription, filters the shop products, picks the layout and starts the background
 * downloads. FillPlan writes each slot's texts, and the Subscribe methods buy the product stored
 * for that slot. A static handle lets pending downloads be cancelled on a new Show, on a plan
 * switch or on destroy.
 */
using System;
using System.Collections.Generic;
using static Song;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Privaren.Networking;
using Zenject;

public class LicensedPremiumMenuPage : AbstractSubscriptionsMenuPage<LicensedPremiumMenuPage>
{
	private IUserProfileManager profileManager;

	/// <summary>
	/// Set by Show. Onboarding forces the one-plan view and a success callback on
	/// SinglePageSubscribe, and UnlockFromMission swaps the close button for the later button.
	/// </summary>
	private GKORHYe upgradeMode;

	/// <summary>
	/// Set in PopulateItems, and true only when no free trial was started and the user is not
	/// upgrading.
	/// </summary>
	private bool freeTrial;

	private bool upgrade;

	private string instrumentLabel;

	/// <summary>
	/// Chooses between the onboarding panel and the two lesson ads, and decides which branch of
	/// ShowPaymentInfoPage applies.
	/// </summary>
	private bool onePlanView;

	private const string OnePageViewBackground = "Premium/Images/Artists-collage-landscape-darker.jpg";

	private const string TwoPageViewItemBackground = "Premium/Images/Artists-collage-portrait-darker.jpg";

	private Action<bool> callback;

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

	private ShopItem leftProduct;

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

	private ShopItem rightProduct;

	/// <summary>
	/// Chosen only in SetupOnePlanView, and bought by SinglePageSubscribe.
	/// </summary>
	private ShopItem singleViewProduct;

	/// <summary>
	/// Shop products without the all-instruments ones, narrowed further in PopulateItems. The
	/// two-plan view reads fixed indices from this list.
	/// </summary>
	private List<ShopItem> products;

	private bool isUnlock;

	/// <summary>
	/// Starts true, so the first non-trial, non-upgrade view shows products[2] and products[3].
	/// ChangeSeenPlans flips it.
	/// </summary>
	private bool showingOtherPlans = true;

	/// <summary>
	/// Static, so a later Show can dispose downloads still pending from the previous page before it
	/// creates a new one.
	/// </summary>
	private static IDisposable imageRequestHandle;

	[Inject]
	public void InjectDependencies(IUserProfileManager profileManager)
	{
		this.profileManager = profileManager;
	}

	/// <summary>
	/// The previous download handle is disposed first. The title stays hidden until PopulateItems
	/// turns it back on.
	/// </summary>
	public static void Show(Action<bool> callback, AdContent source = null, int? lessonIndex = null, int? adIndex = null, string adId = null, GKORHYe upgradeMode = GKORHYe.Default)
	{
		if(imageRequestHandle != null)
		{
			imageRequestHandle.Dispose();
		}
		var currentPage = CreateInstance();
		currentPage.upgradeMode = upgradeMode;
		// Both unlock modes count as unlocking, which restricts the product list and favours the
		// one-plan view.
		currentPage.isUnlock = upgradeMode == GKORHYe.Unlock || upgradeMode == GKORHYe.UnlockFromMission;
		currentPage.callback = callback;
		currentPage.TitleLabel.gameObject.SetActive(false);
		currentPage.ShowInstance(source, upgradeMode == GKORHYe.Onboarding, lessonIndex, adIndex, adId);
	}

	/// <summary>
	/// Returns true only when a profile with a subscription exists, the instrument being compared
	/// matches the current one, the licensed-songs flag is on, and that instrument appears in
	/// LicensedContentInstruments.
	/// </summary>
	public static bool LicensedContentPlansSupported()
	{
		// A missing ProfileManager singleton gives a null profile, and so false.
		Profile subscription = ((!(SingletonBehaviour<ProfileManager>.Instance != null)) ? null : SingletonBehaviour<ProfileManager>.Instance.Current);
		if (subscription == null || subscription.Subscription == null)
		{
			return false;
		}
		string text = InstrumentEx.ApiString(ProfileManager.CurrentInstrument);
		// When OJLFKWe() is false the current instrument is compared with itself, so the match
		// check at the next step passes.
		string text2 = ((!subscription.Subscription.OJLFKWe()) ? text : subscription.Subscription.SubscribedInstrument);
		if (!text.Equals(text2))
		{
			return false;
		}
		if (!VariableDeclarations.Retention.LicensedSongs.Value)
		{
			return false;
		}
		foreach (string value in VariableDeclarations.Revenue.LicensedContentInstruments.Value.Values)
		{
			if (text2.Equals(value))
			{
				return true;
			}
		}
		return false;
	}

	protected override bool PopulateItems()
	{
		if (!base.PopulateItems())
		{
			return false;
		}
		MenuPage<LicensedPremiumMenuPage>.Instance.TitleLabel.gameObject.SetActive(true);
		Subscription subscription = profileManager.Current.Subscription;
		upgrade = subscription.KQCfYaf();
		freeTrial = !subscription.FreeTrialStarted && !upgrade;
		instrumentLabel = InstrumentEx.DisplayString(profileManager.CurrentInstrument).ToLower();
		// Plans for all instruments never appear on this page.
		products = shopManager.Products.FindAll((ShopItem p) => !SubscriptionProductInfo.IsForAllInstruments(p.ID));
		if (isUnlock || upgrade)
		{
			// Unlocking or upgrading keeps only licensed products, plus the current plan's product
			// when upgrading.
			products = products.FindAll((ShopItem p) => p.Licensed || (upgrade && p.ID == subscription.Plan.Id));
		}
		if (upgradeMode == GKORHYe.UnlockFromMission)
		{
			CloseButton.SetActive(false);
			LaterButton.SetActive(true);
			LaterButtonText.text = "Play a free song instead";
		}
		// One-plan view applies to onboarding, to unlocking without an upgrade, and to unlocking
		// with exactly two products left. Every other case uses two plans.
		onePlanView = upgradeMode == GKORHYe.Onboarding || (isUnlock && !upgrade) || (isUnlock && products.Count == 2);
		List<IObservable<Texture2D>> list = new List<IObservable<Texture2D>>();
		if (onePlanView)
		{
			list.AddRange(SetupOnePlanView());
		}
		else
		{
			list.AddRange(SetupTwoPlansView());
		}
		if (list.Count > 0)
		{
			// WhenAll merges the downloads, and Subscribe starts them. The handle is kept so that
			// the downloads can be cancelled later.
			imageRequestHandle = list.WhenAll().Subscribe();
		}
		OnboardingTrialAdPremium.SetActive(onePlanView);
		LessonTrialAds.SetActive(!onePlanView);
		return true;
	}

	/// <summary>
	/// Uses the same billing-text rules as FillPlan, but for the single licensed yearly product.
	/// </summary>
	private List<IObservable<Texture2D>> SetupOnePlanView()
	{
		List<IObservable<Texture2D>> list = new List<IObservable<Texture2D>>();
		LineTop.SetActive(false);
		TitleLabel.text = string.Format((!isUnlock) ? "Start your 7-day free trial for {0}" : "Unlock all popular songs for {0}", instrumentLabel);
		SeeOtherPlansButton.SetActive(false);
		// The product list must hold a licensed product passing SubscriptionProductInfo.IsYearly, because the
		// labels below read it directly.
		singleViewProduct = products.Find((ShopItem p) => p.Licensed && SubscriptionProductInfo.IsYearly(p.ID));
		OnboardingText.text = ((!upgrade) ? "Learn popular songs without limits and distractions with Premium+" : "Learn your favorite songs by upgrading to Premium+ subscription");
		OnboardingCurrency.text = singleViewProduct.Currency;
		// The large price is always the monthly amount, including for a yearly product.
		OnboardingPrice.text = singleViewProduct.MonthlyAmount.ToString();
		if (YearlyMonthlyAvailable())
		{
			OnboardingBillingDescription.text = ((!SubscriptionProductInfo.IsYearly(singleViewProduct.ID)) ? "Charged monthly, cancel anytime" : "Yearly plan, paid monthly");
		}
		else
		{
			// For example, a yearly product with Currency "EUR" and TotalAmount 59.99 reads "EUR
			// 59.99 charged every year".
			OnboardingBillingDescription.text = $"{singleViewProduct.Currency} {singleViewProduct.TotalAmount} charged every {((!SubscriptionProductInfo.IsYearly(singleViewProduct.ID)) ? "month" : "year")}";
		}
		if (upgrade)
		{
			Subscription subscription = profileManager.Current.Subscription;
			// The free-trial wording is used only for trials that are not of the iOS subscription
			// kind.
			bool flag = subscription.OnFreeTrial && subscription.SubscriptionType != Subscription.SubscriptionKind.IosSubscription;
			OnboardingBuyButtonText.text = ((!flag) ? "Upgrade" : "Upgrade your free trial");
		}
		else
		{
			OnboardingBuyButtonText.text = ((!freeTrial) ? "Select" : "Start your 7-day free trial");
		}
		OnboardingCycle.text = ((!freeTrial) ? "/month" : "/month after trial");
		list.Add(SetupBackground("Premium/Images/Artists-collage-landscape-darker.jpg", AdBackground, false, Screen.height));
		return list;
	}

	/// <summary>
	/// Downloads the image from the API base address joined with the path, and applies it when it
	/// arrives.
	/// </summary>
	private IObservable<Texture2D> SetupBackground(string path, RawImage image, bool setBackgroundEnabled, float assetHeight, bool forceGrayScale = false)
	{
		return Privaren.Networking.HTTP.DownloadImage(new BasicRequest(ApiAddresses.CloudFrontBaseUrl + "/" + path), null).Do(delegate(Texture2D response)
		{
			// Unity's overloaded null check is true once the page is destroyed, so an image that
			// arrives late is not applied to a dead page.
			if (this != null)
			{
				OnTextureLoaded(response, image, setBackgroundEnabled, assetHeight, forceGrayScale);
			}
		});
	}

	private void OnTextureLoaded(Texture2D texture, RawImage image, bool setBackgroundEnabled, float assetHeight, bool forceGrayScale)
	{
		image.gameObject.SetActive(true);
		image.texture = texture;
		image.color = Colors.White;
		// The net tint is white at 75% opacity.
		image.color = ColorExtensions.WithAlpha(image.color, 0.75f);
		// A false flag, as in the one-plan landscape background, lets height drive width. Two-plan
		// portrait backgrounds let width drive height.
		image.GetComponent<AspectRatioFitter>().aspectMode = ((!setBackgroundEnabled) ? AspectRatioFitter.AspectMode.HeightControlsWidth : AspectRatioFitter.AspectMode.WidthControlsHeight);
		// For example, a 1920×1080 texture gives an aspect ratio of about 1.78.
		image.GetComponent<AspectRatioFitter>().aspectRatio = (float)texture.width / (float)texture.height;
	}

	/// <summary>
	/// Picks which indices of products fill each slot. This assumes the filtered list has at least
	/// four items when not upgrading, and two or three when upgrading.
	/// </summary>
	private List<IObservable<Texture2D>> SetupTwoPlansView()
	{
		int count = products.Count;
		if (!upgrade)
		{
			if (freeTrial)
			{
				TitleLabel.text = $"Start your 7-day free trial for {instrumentLabel}";
				SeeOtherPlansButton.SetActive(false);
				FillLeftPlan(products[1]);
				FillRightPlan(products[3]);
			}
			else
			{
				SeeOtherPlansButton.SetActive(true);
				// The See other plans button toggles showingOtherPlans. The licensed pair [2] and
				// [3] shows first, and the plain Premium pair [0] and [1] shows after one toggle.
				if (showingOtherPlans)
				{
					TitleLabel.text = $"Unlock all popular songs for {instrumentLabel}";
					FillLeftPlan(products[2]);
					FillRightPlan(products[3]);
				}
				else
				{
					TitleLabel.text = $"Get Premium for {instrumentLabel}";
					FillLeftPlan(products[0]);
					FillRightPlan(products[1]);
				}
			}
		}
		else if (upgrade && count == 3)
		{
			TitleLabel.text = "Unlock all popular songs for guitar";
			SeeOtherPlansButton.SetActive(false);
			FillLeftPlan(products[1]);
			FillRightPlan(products[2]);
		}
		else if (upgrade && count == 2)
		{
			Subscription subscription = profileManager.Current.Subscription;
			TitleLabel.text = ((!subscription.LicensedContent) ? $"Unlock all popular songs for {instrumentLabel}" : "Save 50% with the yearly plan");
			SeeOtherPlansButton.SetActive(false);
			// The false argument turns the left slot into a "Current plan" card without a buy
			// button.
			FillLeftPlan(products[0], false);
			FillRightPlan(products[1]);
		}
		else
		{
			// leftProduct and rightProduct keep their earlier values, which are null on the first
			// call. SetTwoPlansBackgrounds treats null as not licensed.
			Debug.LogError("unexpected number of upgrade elements: " + count);
			LeftTrialAd.SetActive(false);
			RightTrialAd.SetActive(false);
		}
		return SetTwoPlansBackgrounds();
	}

	/// <summary>
	/// Only licensed slots get the portrait collage. Each other slot has its background hidden.
	/// </summary>
	private List<IObservable<Texture2D>> SetTwoPlansBackgrounds()
	{
		List<IObservable<Texture2D>> list = new List<IObservable<Texture2D>>();
		bool flag = leftProduct != null && leftProduct.Licensed;
		bool flag2 = rightProduct != null && rightProduct.Licensed;
		if(flag)
		{
			list.Add(SetupBackground("Premium/Images/Artists-collage-portrait-darker.jpg", LeftBackground, true, Screen.width / 2, true));
		}
		else
		{
			LeftBackground.gameObject.SetActive(false);
		}
		if(flag2)
		{
			list.Add(SetupBackground("Premium/Images/Artists-collage-portrait-darker.jpg", RightBackground, true, Screen.width / 2, true));
		}
		else
		{
			RightBackground.gameObject.SetActive(false);
		}
		// The top line shows only when both slots match, meaning both are licensed or neither is.
		LineTop.SetActive(flag2 == flag);
		return list;
	}

	private void FillLeftPlan(ShopItem product, bool includeBackground = true)
	{
		leftProduct = product;
		FillPlan(product, LeftPremiumTypeLabel, LeftPlanNameLabel, LeftCurrencyLabel, LeftPriceLabel, LeftBuyButton, LeftBuyButtonText, LeftBillingDescription, LeftBullets, LeftLicensedBullets, includeBackground);
	}

	private void FillRightPlan(ShopItem product, bool includeBackground = true)
	{
		rightProduct = product;
		FillPlan(product, RightPremiumTypeLabel, RightPlanNameLabel, RightCurrencyLabel, RightPriceLabel, RightBuyButton, RightBuyButtonText, RightBillingDescription, RightBullets, RightLicensedBullets, includeBackground);
	}

	private void FillPlan(ShopItem product, Text premiumTypeLabel, Text planNameLabel, Text currencyLabel, Text priceLabel, GameObject buyButton, Text buyButtonText, Text billingDescription, GameObject bullets, GameObject licensedBullets, bool includeBackground)
	{
		currencyLabel.text = product.Currency;
		priceLabel.text = product.MonthlyAmount.ToString();
		if (includeBackground)
		{
			premiumTypeLabel.text = ((!product.Licensed) ? "Premium" : "Premium+");
		}
		else
		{
			premiumTypeLabel.text = "Current plan";
		}
		premiumTypeLabel.color = ((!product.Licensed) ? Colors.White : Colors.Badges.Gold);
		bullets.SetActive(!product.Licensed);
		licensedBullets.SetActive(product.Licensed);
		buyButton.SetActive(includeBackground);
		if (freeTrial)
		{
			planNameLabel.text = $"for {instrumentLabel}";
		}
		else
		{
			Subscription subscription = profileManager.Current.Subscription;
			// Someone upgrading from a yearly plan does not see "save 50%!" on the yearly option.
			if (upgrade && SubscriptionProductInfo.IsYearly(subscription.Plan.Id))
			{
				planNameLabel.text = ((!SubscriptionProductInfo.IsYearly(product.ID)) ? "monthly plan" : "yearly plan");
			}
			else
			{
				planNameLabel.text = ((!SubscriptionProductInfo.IsYearly(product.ID)) ? "monthly plan" : "yearly plan, save 50%!");
			}
		}
		if (upgrade)
		{
			buyButtonText.text = "Upgrade";
		}
		else
		{
			buyButtonText.text = ((!freeTrial) ? "Select" : "Start free trial");
		}
		if (YearlyMonthlyAvailable())
		{
			billingDescription.text = ((!SubscriptionProductInfo.IsYearly(product.ID)) ? "Charged monthly, cancel anytime" : "Yearly plan, paid monthly");
		}
		else
		{
			billingDescription.text = $"{product.Currency} {product.TotalAmount} charged every {((!SubscriptionProductInfo.IsYearly(product.ID)) ? "month" : "year")}";
		}
	}

	/// <summary>
	/// This shows both monthly amounts only for a free-trial two-plan view, and the single amount
	/// for the one-plan view. Otherwise it falls back to the page with no arguments. The
	/// yearly-monthly option must be available in both amount cases.
	/// </summary>
	public override void ShowPaymentInfoPage()
	{
		if (freeTrial && !onePlanView && YearlyMonthlyAvailable() && leftProduct != null && rightProduct != null)
		{
			PaymentDetailsMenuPage.Show(leftProduct.MonthlyAmount, rightProduct.MonthlyAmount, leftProduct.Currency);
		}
		else if (onePlanView && YearlyMonthlyAvailable() && singleViewProduct != null)
		{
			PaymentDetailsMenuPage.Show(singleViewProduct.MonthlyAmount, null, singleViewProduct.Currency);
		}
		else
		{
			PaymentDetailsMenuPage.Show();
		}
	}

	/// <summary>
	/// OnSuccess is passed as the after-purchase action only in onboarding mode. Otherwise it is
	/// null.
	/// </summary>
	public void SinglePageSubscribe()
	{
		Action after = null;
		if (upgradeMode == GKORHYe.Onboarding)
		{
			after = OnSuccess;
		}
		// The ad ID is null when adContent is null.
		singleViewProduct.Buy(source, freeTrial, after, lessonIndex, adIndex, (adContent == null) ? null : adContent.AdId);
	}

	public void LeftSubscribe()
	{
		leftProduct.Buy(source, freeTrial, OnSuccess, lessonIndex, adIndex, (adContent == null) ? null : adContent.AdId);
	}

	public void RightSubscribe()
	{
		rightProduct.Buy(source, freeTrial, OnSuccess, lessonIndex, adIndex, (adContent == null) ? null : adContent.AdId);
	}

	/// <summary>
	/// Only the non-trial, non-upgrade branch of SetupTwoPlansView reads showingOtherPlans. That is
	/// also the only branch that shows the button.
	/// </summary>
	public void ChangeSeenPlans()
	{
		if(imageRequestHandle != null)
		{
			imageRequestHandle.Dispose();
		}
		showingOtherPlans = !showingOtherPlans;
		List<IObservable<Texture2D>> list = SetupTwoPlansView();
		if (list.Count > 0)
		{
			imageRequestHandle = list.WhenAll().Subscribe();
		}
	}

	/// <summary>
	/// Reports false. Because OnSuccess clears callback after reporting true, a page that has
	/// succeeded reports nothing here.
	/// </summary>
	protected override void PerformCallbacks()
	{
		if (callback != null)
		{
			callback(false);
		}
	}

	/// <summary>
	/// Success is reported only when a page instance exists. Hide runs in every case.
	/// </summary>
	public static void CloseWithSuccessState(bool success)
	{
		if (MenuPage<LicensedPremiumMenuPage>.Instance != null && success)
		{
			MenuPage<LicensedPremiumMenuPage>.Instance.OnSuccess();
		}
		Hide();
	}

	/// <summary>
	/// Clearing callback ensures it gets true at most once.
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
	/// Returns false when the feature flag is off or the current plan passes SubscriptionProductInfo.IsMonthly.
	/// </summary>
	private bool YearlyMonthlyAvailable()
	{
		Subscription subscription = profileManager.Current.Subscription;
		// A null Plan counts as not monthly, so with the flag on the result is true.
		bool flag = subscription.Plan != null && SubscriptionProductInfo.IsMonthly(subscription.Plan.Id);
		return VariableDeclarations.Revenue.YearlyM && !flag;
	}

	/// <summary>
	/// Cancels any pending downloads so that none of them finish against a destroyed page.
	/// </summary>
	protected override void OnDestroy()
	{
		if(imageRequestHandle != null)
		{
			imageRequestHandle.Dispose();
		}
		base.OnDestroy();
	}
}
