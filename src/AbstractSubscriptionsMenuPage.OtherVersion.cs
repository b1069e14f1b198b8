/*
 * Shows subscription products either as a plain shop or onboarding page, or as an ad page inside a
 * lesson when ad data is given. ShowInstance opens the page, stores the context fields, lays out
 * the page for ad or plain mode, fills it with products and then sends a shop-entered analytics
 * event. Populate listens to the shop manager's ProductsUpdated event and keeps a loading state
 * until products exist; PopulateItems then swaps the loading indicator for the content. Close
 * waits for a reminder popup before the base close and the subclass callbacks run, and it stops
 * listening for product updates at once. The shop manager must be injected before ShowInstance is
 * called.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public abstract class AbstractSubscriptionsMenuPage<T> : AnimatedMenuPage<T>
	where T : AbstractSubscriptionsMenuPage<T>
{
	/// <summary>
	/// The bottom bar is 150 high normally and 195 in ad mode or when the billing details button is
	/// active.
	/// </summary>
	const int BottomBarStandardHeight = 150;
	const int BottomBarHeightInAds = 195;

	[Header("Common Elements")]
	public Text TitleLabel;
	public Fader LoadingIndicator;
	public Fader LoadingFailed;
	public Fader MainContent;
	public Fader BottomButtonsRoot;
	public GameObject CloseButton;
	public GameObject LessonTimeCircle;
	public GameObject BillingDetailsButton;
	public AdvertisementBackground AdvertisementBackground;

	/// <summary>
	/// Null means shop or onboarding mode. Non-null means ad mode, which changes the back-button
	/// behaviour and the layout.
	/// </summary>
	protected Models.ShoppingForAds.Ad adContent;

	protected bool onboardingMode;
	protected string source;
	protected int? lessonIndex;
	protected int? adIndex;
	protected ShopManager shopManager;

	[Inject]
	public void Initialize(ShopManager shopManager)
	{
		this.shopManager = shopManager;
	}

	/// <param name="adContent">If this is an ad view ad data must be provided</param>
	protected void ShowInstance(Models.ShoppingForAds.Ad adContent, bool onboardingMode, int? lessonIndex, int? adIndex, string source)
	{
		Open();
		this.onboardingMode = onboardingMode;
		this.lessonIndex = lessonIndex;
		this.adIndex = adIndex;
		this.adContent = adContent;
		this.source = source;
		// SetupAdMode runs before Populate, so its height check sees BillingDetailsButton's active
		// state as it was before this call.
		SetupAdMode(adContent != null);
		Populate();
		string adId = adContent != null ? adContent.AdId : null;
		// The runtime subclass name is reported as the shop type.
		string shopType = GetType().Name;
		SendShopEnterEvent(shopType, source, lessonIndex, adIndex, adId);
	}

	/// <summary>
	/// Hides active instance if one is active
	/// </summary>
	public static void Hide()
	{
		if (Instance == null)
			return;
		Instance.Close();
	}

	public void OnLaterOnOrDismissPressed()
	{
		Close();
	}

	protected override void Close()
	{
		// The base close and PerformCallbacks run only when the popup's observable emits, but the
		// event handler is removed right away.
		ReminderPopups.Show(ReminderType.FreePlaytimeReminder, ReminderTrigger.PremiumAd, false)
			.Subscribe(_ =>
			{
				base.Close();
				PerformCallbacks();
			});
		shopManager.ProductsUpdated -= OnShoppingProductsChanged;
	}

	public override void OnBackPressed()
	{
		// With no ad, back closes the page. In ad mode it closes only in the editor or in
		// development mode; otherwise the press is ignored. The two conditions exclude each other,
		// so the base close never runs twice.
		if(adContent == null)
		{
			//onboarding or shop mode, just close
			base.OnBackPressed();
		}
		if (CanSkipDevMode() && adContent != null)
		{
			//middle of the lesson, allow close only in editor or developer mode
			base.OnBackPressed();
		}
	}

	private bool CanSkipDevMode()
	{
		return PlatformDefines.Editor || ApplicationProperties.DevelopmentMode;
	}

	protected virtual void SetupAdMode(bool adMode)
	{
		if (adMode)
		{
			AdvertisementBackground.ShowAdContent(adContent);
		}
		RectTransform bottomButtons = (RectTransform)BottomButtonsRoot.transform;
		// For example, plain mode with no billing button gives 150, and ad mode gives 195.
		bool extraHeight = adMode || BillingDetailsButton.activeSelf;
		bottomButtons.SetHeight(extraHeight ? BottomBarHeightInAds : BottomBarStandardHeight);
		CloseButton.SetActive(!adMode);
		// The development override runs after the ad-mode rule, so the close button shows even on
		// ads.
		if (CanSkipDevMode())
		{
			CloseButton.SetActive(true);
		}
		// The timer circle shows only for ads inside a lesson, not for ads during onboarding.
		LessonTimeCircle.SetActive(adMode && !onboardingMode);
	}

	protected virtual void Populate()
	{
		// Removing the handler before adding it keeps exactly one handler, even when Populate runs
		// many times.
		shopManager.ProductsUpdated -= OnShoppingProductsChanged;
		shopManager.ProductsUpdated += OnShoppingProductsChanged;
		LoadingIndicator.Show();
		MainContent.Hide();
		BottomButtonsRoot.Hide();
		LoadingFailed.Hide();
		BillingDetailsButton.SetActive(shopManager.Products != null);
		// If products are already cached, the page fills now. Otherwise it waits for
		// ProductsUpdated.
		if (shopManager.Products != null)
		{
			PopulateItems();
		}
	}

	protected virtual void OnShoppingProductsChanged()
	{
		PopulateItems();
	}

	protected virtual bool PopulateItems()
	{
		List<SubscriptionData> products = shopManager.Products;
		// On failure the loading indicator is not hidden, so it stays visible together with the
		// failure view.
		if (products == null)
		{
			LoadingFailed.Show();
			return false;
		}
		LoadingIndicator.Hide();
		MainContent.Show();
		BottomButtonsRoot.Show();
		BillingDetailsButton.SetActive(true);
		// Overrides can use the return value to skip their own filling when there are no products.
		return true;
	}

	private void SendShopEnterEvent(string shopType, string source, int? lessonIndex, int? adIndex, [CanBeNull] string adId)
	{
		var eventParameters = new Dictionary<string, object>();
		// Only values that are present are sent. For example, a shop opened from a menu with no
		// lesson or ad sends only "Shop Type" and "source".
		if (!string.IsNullOrEmpty(shopType))
		{
			eventParameters.Add("Shop Type", shopType);
		}
		if (lessonIndex.HasValue)
		{
			eventParameters.Add("lesson_index", lessonIndex.Value);
		}
		if (adIndex.HasValue)
		{
			eventParameters.Add("ad_index", adIndex.Value);
		}
		if (adId != null)
		{
			eventParameters.Add("adId", adId);
		}
		if (!string.IsNullOrEmpty(source))
		{
			eventParameters.Add("source", source);
		}
		MenuAnalytics.ShopEntered(eventParameters);
	}

	protected abstract void PerformCallbacks();
	public abstract void ShowPaymentInfoPage();
}
