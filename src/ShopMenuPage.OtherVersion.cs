/*
 * Drives the shop page. The static Show creates the singleton page, opens it and subscribes
 * PopulateItems to product updates. If products are not loaded yet it shows a loading indicator
 * and waits; otherwise it fills the item views at once. PopulateItems uses the feature flags and
 * the product count to pick how many item views to build and which product index each one shows,
 * and InstantiateUIItems rebuilds the views only when that count changes. Populate sets platform
 * logos, header texts and visible slides, then places the swipe label. Close invokes the callback
 * given to Show and drops the product subscription, so every Show pairs with a Close.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using DG.Tweening;
using UnityEngine.Events;
using Privaren.CloudservicesAPI;
using UnityEngine.UI;
using PrivarenLib;
using PrivarenLib.Localization;
using UniRx;


/// <summary>
/// T is the concrete derived page, so the static Show and Hide act on that page's own Instance.
/// </summary>
public class ShopMenuPage<T> : AnimatedMenuPage<T> where T : ShopMenuPage<T>
{	
	public Transform slidesParent;
	public GameObject DetailsButton;

	public Transform[] normalSlides;
	public Transform songsSlide;
	public Transform swipeLabel;
	public Transform subscriptionItemsParent;
	public ShopItemView uiItemPrefab;
	public ShopItemView2 yearlyOnlyUiItemPrefab;
	public ShopItemViewHigherIosPrices higherIosPricesUiItemPrefab;
	public Text paymentTitle;
	public Text paymentSubTitle;
	public TransformSnappingScrollView SnappingScrollView;
	public GameObject LoadingIndicator;

	public GameObject AppStoreRatingWrapper;
	public GameObject[] IosLogos;
	public GameObject[] AndroidLogos;

	/// <summary>
	/// Stored by ShowInstance and read by PossiblyHideSlides to decide whether the songs slide is
	/// active.
	/// </summary>
	private bool fromSongs;
	private Action callback;
	/// <summary>
	/// Views currently under subscriptionItemsParent; their count is what InstantiateUIItems
	/// compares against to skip a rebuild.
	/// </summary>
	private List<ShopItemView> uiItems = new List<ShopItemView>();


	protected List<ShopItemView> UiItems
	{
		get { return uiItems; }
		set { uiItems = value; }
	}

	/// <summary>
	/// Flipped by ShowOtherPlans to alternate between its two product layouts.
	/// </summary>
	protected bool OtherPlansShown { get; set; }

	protected override void Awake()
	{
		base.Awake();

		// Subscribed once for the page's lifetime, unlike ProductsUpdated, which is re-subscribed
		// on every show.
		SnappingScrollView.CurrentPageChanged += HandleCurrentPageChanged;
		
	}
	
	public static void Show(bool fromSongs = false, Action callback = null)
	{
		// CreateInstance must run first so that Instance exists for ShowInstance.
		CreateInstance();
		Instance.ShowInstance(fromSongs, callback);
	}
	
	protected virtual void ShowInstance(bool fromSongs, Action callback)
	{
		Open();
		this.fromSongs = fromSongs;
		this.callback = callback;

		// Removing before adding keeps a single subscription when Show is called again while the
		// page is open, so PopulateItems runs once per update.
		ShopManager.ProductsUpdated -= PopulateItems;
		ShopManager.ProductsUpdated += PopulateItems;
		// Null products means they are not loaded yet; the subscription above calls PopulateItems
		// once they arrive, and PopulateItems hides the indicator.
		if (ShopManager.Products == null)
		{
			LoadingIndicator.SetActive(true);
			ShopManager.EnsureValidProductsAvailable();
		}
		else
		{
			PopulateItems();
		}

		AnalyticsHandler.SendAnalyticsEvent("Shop Entered", "Shop");

		// The rating wrapper is active on every platform except Android.
		AppStoreRatingWrapper.SetActive(!PlatformDefines.Android);

		Populate();
	}

	public static void Hide()
	{
		if (Instance == null)
		{
			return;
		}

		Instance.Close();
	}

	/// <summary>
	/// The callback fires on every close, Hide included; unsubscribing stops late product updates
	/// from rebuilding views on a closed page.
	/// </summary>
	protected override void Close()
	{
		base.Close();
		
		if(callback != null)
			callback.Invoke();

		ShopManager.ProductsUpdated -= PopulateItems;
		
		PaymentUI.ClearPaymentMenuResources();
	}

	void Populate()
	{
		SetPaymentSlideTexts();

		if (PlatformDefines.Android)
		{
			DetailsButton.SetActive(false);
		}

		// iOS logos are hidden only on Android and Android logos only on iOS, so other platforms
		// keep both sets active.
		foreach (GameObject iosLogo in IosLogos)
        {
            iosLogo.SetActive(!PlatformDefines.Android);
        }

        foreach (GameObject androidLogo in AndroidLogos)
        {
            androidLogo.SetActive(!PlatformDefines.IOS);
        }

        PossiblyHideSlides();
	}

	/// <summary>
	/// Sets the texts in payment slide.
	/// </summary>
	protected virtual void SetPaymentSlideTexts()
	{
		// Checked in order: no plan, then monthly for the current instrument, then monthly for all
		// instruments; any other existing plan gets the last text.
		if (string.IsNullOrEmpty(ShopManager.CurrentPlanId))
		{
			paymentTitle.text = "Get a premium subscription!";
			paymentSubTitle.text = string.Empty;
		}
		else if (ShopManager.HasMonthlySubscriptionForCurrentInstrument)
		{
			paymentTitle.text = "Save 50% per month";
			paymentSubTitle.text = "by upgrading to a yearly plan";
		}
		else if (ShopManager.HasMonthlySubscriptionForAllInstruments)
		{
			paymentTitle.text = "Upgrade your plan";
			paymentSubTitle.text = "and save money";
		}
		else
		{
			paymentTitle.text = "Learn another instrument";
			paymentSubTitle.text = "for half the price!";
		}
	}

	private void PopulateItems()
	{
		List<BillingProduct> products = ShopManager.Products;
		// Covers an update raised while products are still missing.
		if (products == null)
		{
			return;
		}

		LoadingIndicator.SetActive(false);

		// The yearly-only layout needs no current plan and at least four products, and it shows
		// products[3] then products[1], with upsell features only on the second. With five
		// products, indexes 0, 2 and 4 are not shown.
		if (FeatureFlags.DisplayOnlyYearlyPlansInTheShop.IsEnabled && string.IsNullOrEmpty(ShopManager.CurrentPlanId) && products.Count >= 4)
		{
			InstantiateUIItems(2);
			UiItems[0].SetUI(products[3], isLast: false, ShowUpsellFeatures: false);
			UiItems[0].ResizeBackground(true);
			UiItems[1].SetUI(products[1], isLast: false, ShowUpsellFeatures: true);
			UiItems[1].ResizeBackground(true);
		}
		else if (FeatureFlags.DisplayHigherPricesOnIos.IsEnabled)
		{
			InstantiateUIItems(2);
			UiItems[0].SetUI(products[0], isLast: false, ShowUpsellFeatures: false);
			UiItems[0].ResizeBackground(true);
			UiItems[1].SetUI(products[1], isLast: false, ShowUpsellFeatures: false);
			UiItems[1].ResizeBackground(true);
		}
		else if(products.Count == 4)
		{
			InstantiateUIItems(3);

			UiItems[0].SetUI(products[0], isLast: false);
			UiItems[1].SetUI(products[1], isLast: false);
			UiItems[2].SetUI(products[3], isLast: true);
		}
		else if(products.Count == 3)
		{
			InstantiateUIItems(3);

			UiItems[0].SetUI(products[0], isLast: false);
			UiItems[1].SetUI(products[1], isLast: false);
			UiItems[2].SetUI(products[2], isLast: false);
		}
		else if(products.Count == 2)
		{
			InstantiateUIItems(2);

			UiItems[0].SetUI(products[0], isLast: false);
			UiItems[1].SetUI(products[1], isLast: false);
		}
	}
	
	/// <summary>
	/// Sends the event each time the scroll view lands on its last page, not only the first time.
	/// </summary>
	void HandleCurrentPageChanged(object s, EventArgs e)
	{
		int currentPage = SnappingScrollView.CurrentPage;
		if (currentPage == SnappingScrollView.ItemCount - 1)
		{
			AnalyticsHandler.SendAnalyticsEvent("Carousel Finished", "shop");
		}
	}

	public void CancelUpgrade()
	{
		GenericChoicePopup.Show("Upgrade request canceled", "Looks like we couldn’t handle your request to upgrade! If you want to upgrade, we need your email address to send our instructions. If there’s anything else, please contact:\n\nsupport@helpdesk.example", new string[]{"OK"}, null);
	}

	/// <summary>
	/// When the count is unchanged the existing views are kept, even if a flag now points at a
	/// different prefab; otherwise the prefab is picked with the same flag priority PopulateItems
	/// uses.
	/// </summary>
	private void InstantiateUIItems(int amount)
	{
		if (amount == UiItems.Count)
			return;

		// Remove all old items
		for (int i = 0; i < UiItems.Count; i++)
		{
			Destroy(UiItems[i].gameObject);
		}

		UiItems.Clear();
		
		for (int i = 0; i < amount; i++)
		{
			if(FeatureFlags.DisplayOnlyYearlyPlansInTheShop.IsEnabled)
			{
				UiItems.Add(UIHelpers.InstantiateAndPrepare(subscriptionItemsParent, yearlyOnlyUiItemPrefab));
			}
			else if(FeatureFlags.DisplayHigherPricesOnIos.IsEnabled)
			{
				UiItems.Add(UIHelpers.InstantiateAndPrepare(subscriptionItemsParent, higherIosPricesUiItemPrefab));
			}
			else
			{
				UiItems.Add(UIHelpers.InstantiateAndPrepare(subscriptionItemsParent, uiItemPrefab));
			}
		}
	}

	/// <summary>
	/// Needs four products and three views. The first call (flag false) shows indexes 2, 3 and 1;
	/// the next call restores 0, 1 and 3; each call flips the flag.
	/// </summary>
	public virtual void ShowOtherPlans()
	{
		List<BillingProduct> products = ShopManager.Products;

		if(products.Count < 4)
		{
			return;
		}
		else if(!OtherPlansShown)
		{
			UiItems[0].SetUI(products[2], isLast: false);
			UiItems[1].SetUI(products[3], isLast: false);
			UiItems[2].SetUI(products[1], isLast: true);
		}
		else
		{
			UiItems[0].SetUI(products[0], isLast: false);
			UiItems[1].SetUI(products[1], isLast: false);
			UiItems[2].SetUI(products[3], isLast: true);
		}
		
		OtherPlansShown = !OtherPlansShown;
	}

	public void ShowPaymentInfoPage()
	{
		SimpleMenuPage<PaymentDetailsPage>.Show();
	}

	private void PossiblyHideSlides()
	{
		// Any profile that has started a premium subscription hides every normal slide; Refresh
		// runs after all the activation changes so the scroll view sees the final set of slides.
		if (ProfileManager.Instance.Current.HasStartedUsingAPremiumSubscription())
		{
			foreach (Transform child in normalSlides)
			{
				child.gameObject.SetActive(false);
			}
		}
		songsSlide.gameObject.SetActive(fromSongs);
		SnappingScrollView.Refresh();
		SetSwipeLabel();
	}

	/// <summary>
	/// On standalone the label is hidden. Otherwise it moves under the first active child of
	/// slidesParent and shows only when more than one slide is active: with three children and the
	/// first hidden, it goes under the second and shows, because the count is 2.
	/// </summary>
	private void SetSwipeLabel()
	{
		if (PlatformDefines.Standalone)
		{
			swipeLabel.gameObject.SetActive(false);
			return;
		}
		int slideCount = 0;
		bool setParent = true;

		foreach (Transform slide in slidesParent)
		{
			if (slide.gameObject.activeSelf)
			{
				slideCount++;
				if (setParent)
				{
					swipeLabel.SetParent(slide);
					setParent = false;
				}
			}
		}
		swipeLabel.gameObject.SetActive(slideCount > 1);
	}
}
