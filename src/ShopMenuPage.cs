/*
 * Shows the shop page and fills its plan item views. Show either opens the licensed premium page
 * or creates the singleton and calls ShowInstance, which stores tracking values, subscribes
 * PopulateItems to the injected manager's ProductsUpdated event and then either starts a plan
 * fetch behind a loading indicator or fills the views at once. PopulateItems maps the product list
 * onto ShopItemView instances built by InstantiateUIItems, and ShowOtherPlans swaps which products
 * they show. Close runs the caller's callback and drops the event subscription.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class ShopMenuPage : ShopMenuPage<ShopMenuPage>
{
}

/// <summary>
/// The self-referencing constraint makes the static Show and Hide act on the derived page's own
/// MenuPage&lt;T&gt; singleton, so subclasses can override ShowInstance, SetPaymentSlideTexts and
/// ShowOtherPlans.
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

	public Text paymentTitle;

	public Text paymentSubTitle;

	public TransformSnappingScrollView SnappingScrollView;

	public GameObject LoadingIndicator;

	public GameObject AppStoreRatingWrapper;

	public GameObject[] IosLogos;

	public GameObject[] AndroidLogos;

	private bool fromSongs;

	private Action callback;

	/// <summary>
	/// Tracking values from the latest ShowInstance; item views receive them only when
	/// InstantiateUIItems creates new views.
	/// </summary>
	private string source;

	private int? lessonIndex;

	private int? adIndex;

	private string adId;

	private fWQaNPB shopManager;

	private List<ShopItemView> uiItems = new List<ShopItemView>();

	protected List<ShopItemView> UiItems
	{
		get { return uiItems; }
		set { uiItems = value; }
	}
	
	protected bool OtherPlansShown { get; set; }

	protected override void Awake()
	{
		base.Awake();
		this.SnappingScrollView.CurrentPageChanged += HandleCurrentPageChanged;
	}

	[Inject]
	public void InjectDependencies(fWQaNPB manager)
	{
		shopManager = manager;
	}

	public static void Show(bool openedFromSongs = false, Action onClose = null, string trackingSource = null, int? trackingLessonIndex = null, int? trackingAdIndex = null, string trackingAdId = null)
	{
		var callback = onClose;
		// When licensed plans are supported, the licensed page handles the whole flow: its success
		// flag is dropped, and openedFromSongs and trackingAdId are not passed on.
		if (LicensedPremiumMenuPage.LicensedContentPlansSupported())
		{
			Action<bool> action = delegate(bool success)
			{
				if (callback != null)
				{
					callback();
				}
			};
			LicensedPremiumMenuPage.Show(action, null, trackingLessonIndex, trackingAdIndex, trackingSource, LicensedPremiumMenuPage.Mode.DEFAULT);
			return;
		}
		MenuPage<T>.CreateInstance();
		MenuPage<T>.Instance.ShowInstance(openedFromSongs, callback, trackingSource, trackingLessonIndex, trackingAdIndex, trackingAdId);
	}

	protected virtual void ShowInstance(bool openedFromSongs, Action onClose, string trackingSource, int? trackingLessonIndex, int? trackingAdIndex, string trackingAdId)
	{
		Open();
		source = trackingSource;
		lessonIndex = trackingLessonIndex;
		adIndex = trackingAdIndex;
		adId = trackingAdId;
		fromSongs = openedFromSongs;
		callback = onClose;
		// Removing before adding keeps a single subscription when the page is shown again before
		// Close.
		shopManager.ProductsUpdated -= PopulateItems;
		shopManager.ProductsUpdated += PopulateItems;
		// A true result means the cached plans are missing or stale, so a fetch starts and
		// PopulateItems runs later from ProductsUpdated; otherwise the cached list is used right
		// away.
		if (shopManager.FXVeGYA())
		{
			LoadingIndicator.SetActive(true);
			shopManager.DXUXEMB();
		}
		else
		{
			PopulateItems();
		}
		var dictionary = new Dictionary<string, object> { { "Shop Type", "All" } };
		AddTrackingData(dictionary, trackingSource, trackingLessonIndex, trackingAdIndex, trackingAdId);
		Analytics.TrackEvent("Shop Entered", dictionary);
		AppStoreRatingWrapper.SetActive(!PlatformDefines.Android);
		Populate();
	}

	/// <summary>
	/// Only values that are set become keys, so absent fields are left out of the event rather than
	/// sent as null; Dictionary.Add throws if data already holds one of these keys.
	/// </summary>
	public static void AddTrackingData(Dictionary<string, object> data, string trackingSource, int? trackingLessonIndex, int? trackingAdIndex, string trackingAdId)
	{
		if (trackingLessonIndex.HasValue)
		{
			data.Add("lesson_index", trackingLessonIndex.Value);
		}
		if (trackingAdIndex.HasValue)
		{
			data.Add("ad_index", trackingAdIndex.Value);
		}
		if (trackingAdId != null)
		{
			data.Add("adId", trackingAdId);
		}
		if (trackingSource != null)
		{
			data.Add("source", trackingSource);
		}
	}

	public static void Hide()
	{
		if (MenuPage<T>.Instance == null)
		{
			return;
		}
		MenuPage<T>.Instance.Close();
	}

	protected override void Close()
	{
		base.Close();
		if (callback != null)
		{
			callback();
		}
		shopManager.ProductsUpdated -= PopulateItems;
	}

	private void Populate()
	{
		SetPaymentSlideTexts();
		if (PlatformDefines.Android)
		{
			DetailsButton.SetActive(false);
		}
		// iOS logos show except on Android and Android logos show except on iOS, so platforms that
		// are neither show both sets.
		foreach (var gameObject in IosLogos)
		{
			gameObject.SetActive(!PlatformDefines.Android);
		}
		foreach (var gameObject2 in AndroidLogos)
		{
			gameObject2.SetActive(!PlatformDefines.IOS);
		}
		PossiblyHideSlides();
	}

	protected virtual void SetPaymentSlideTexts()
	{
		// Checked in order: no plan (null or empty id) gets the generic offer, then the two
		// monthly cases follow; any other plan gets the last texts.
		if (string.IsNullOrEmpty(fWQaNPB.CurrentPlanId))
		{
			paymentTitle.text = "Get a premium subscription!";
			paymentSubTitle.text = string.Empty;
		}
		else if (shopManager.HasMonthlySubscriptionForCurrentInstrument)
		{
			paymentTitle.text = "Save 50% per month";
			paymentSubTitle.text = "by upgrading to a yearly plan";
		}
		else if (shopManager.HasMonthlySubscriptionForAllInstruments)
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
		// Products is null while a refetch is pending, so an early call does nothing and the later
		// ProductsUpdated call fills the views.
		var products = shopManager.Products;
		if (products == null)
		{
			return;
		}
		LoadingIndicator.SetActive(false);
		// With four products the views show products 0, 1 and 3, the last with the flag set, and
		// product 2 waits for ShowOtherPlans; counts other than 2, 3 or 4 leave the views as they
		// are.
		switch (products.Count)
		{
			case 4:
				InstantiateUIItems(3);
				UiItems[0].SetUI(products[0]);
				UiItems[1].SetUI(products[1]);
				UiItems[2].SetUI(products[3], true);
				break;
			case 3:
				InstantiateUIItems(3);
				UiItems[0].SetUI(products[0]);
				UiItems[1].SetUI(products[1]);
				UiItems[2].SetUI(products[2]);
				break;
			case 2:
				InstantiateUIItems(2);
				UiItems[0].SetUI(products[0]);
				UiItems[1].SetUI(products[1]);
				break;
		}
	}

	private void HandleCurrentPageChanged(object sender, EventArgs e)
	{
		var currentPage = this.SnappingScrollView.CurrentPage;
		if (currentPage == this.SnappingScrollView.ItemCount - 1)
		{
			Analytics.TrackEvent("Carousel Finished", null);
		}
	}

	public void CancelUpgrade()
	{
		GenericChoicePopup.Show("Upgrade request canceled", "Looks like we couldn’t handle your request to upgrade! If you want to upgrade, we need your email address to send our instructions. If there’s anything else, please contact:\n\nsupport@musicapp.example", new[]
		{
			"OK"
		}, null, false);
	}

	private void InstantiateUIItems(int nItems)
	{
		// A matching count reuses the existing views without calling SetupSourceDetails again, so
		// they keep the tracking values they were created with.
		if (nItems == UiItems.Count)
		{
			return;
		}
		for (int i = 0; i < UiItems.Count; i++)
		{
			Destroy(UiItems[i].gameObject);
		}
		UiItems.Clear();
		for (int i = 0; i < nItems; i++)
		{
			UiItems.Add(subscriptionItemsParent.InstantiateAndPrepare(uiItemPrefab));
		}
		foreach (var shopItemView in UiItems)
		{
			shopItemView.SetupSourceDetails(source, lessonIndex, adIndex, adId);
		}
	}

	public virtual void ShowOtherPlans()
	{
		var products = shopManager.Products;
		if (products == null || products.Count < 4)
		{
			return;
		}
		// Alternates between two layouts on the same three views: products 2, 3, 1, then back to
		// the 0, 1, 3 layout that PopulateItems sets. It reads indexes up to 3, which is why the
		// count is guarded above, and it expects the three views that PopulateItems builds for
		// four products.
		if (!OtherPlansShown)
		{
			UiItems[0].SetUI(products[2]);
			UiItems[1].SetUI(products[3]);
			UiItems[2].SetUI(products[1], true);
		}
		else
		{
			UiItems[0].SetUI(products[0]);
			UiItems[1].SetUI(products[1]);
			UiItems[2].SetUI(products[3], true);
		}
		OtherPlansShown = !OtherPlansShown;
	}

	public void ShowPaymentInfoPage()
	{
		SimpleMenuPage<PaymentDetailsPage>.Show();
	}

	private void PossiblyHideSlides()
	{
		if (SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.AWBBdKe())
		{
			foreach (var transform in normalSlides)
			{
				transform.gameObject.SetActive(false);
			}
		}
		songsSlide.gameObject.SetActive(fromSongs);
		this.SnappingScrollView.Refresh();
		SetSwipeLabel();
	}

	private void SetSwipeLabel()
	{
		if (PlatformDefines.Standalone)
		{
			swipeLabel.gameObject.SetActive(false);
			return;
		}
		var num = 0;
		var flag = true;
		// The label is moved under the first active slide and shown only if more than one slide is
		// active; e.g. with the normal slides hidden and only the songs slide active, the count is
		// 1 and the label stays hidden.
		foreach (var obj in slidesParent)
		{
			var transform = (Transform)obj;
			if (transform.gameObject.activeSelf)
			{
				num++;
				if (flag)
				{
					swipeLabel.SetParent(transform);
					flag = false;
				}
			}
		}
		swipeLabel.gameObject.SetActive(num > 1);
	}
}
