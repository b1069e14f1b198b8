/*
 * Represents one purchasable subscription product read from JSON with Newtonsoft and drives its
 * purchase. After deserialization the amounts are divided by 100, so the JSON carries them in
 * hundredths of the currency unit. Buy sends dummy profiles to account creation and retries, then
 * resolves the plan, records analytics and tracking events, and either starts a coroutine that
 * shows the payment menu or opens the upgrade web page. The completion callback passed to Buy is
 * kept in a field so the purchase-result handlers can pass it on.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public class ShopItem
{
	/// <summary>
	/// Set by each Buy call that gets past the dummy-profile check, replacing any earlier callback;
	/// the completion handlers below read it.
	/// </summary>
	System.Action onComplete;
	fWQaNPB shop;
	JNEcEdf purchaseFlow;
	NFGREcB store;

	/// <summary>
	/// store is optional and defaults to null.
	/// </summary>
	public ShopItem(fWQaNPB shop, JNEcEdf purchaseFlow, NFGREcB store = null)
	{
		this.shop = shop;
		this.purchaseFlow = purchaseFlow;
		this.store = store;
	}

	[JsonProperty("id")]
	public string ID { get; private set; }

	[JsonProperty("amount")]
	public float TotalAmount { get; private set; }

	[JsonProperty("mprice")]
	public float MonthlyAmount { get; private set; }

	[JsonProperty("currency")]
	public string Currency { get; private set; }

	[JsonProperty("licensed")]
	public bool Licensed { get; private set; }

	/// <summary>
	/// Runs once Newtonsoft has filled the properties: a JSON amount of 999 becomes 9.99. Running
	/// it again would divide a second time.
	/// </summary>
	[OnDeserialized]
	public void OnDeserialized(StreamingContext context)
	{
		TotalAmount /= 100f;
		MonthlyAmount /= 100f;
	}

	public void Buy(string source = null, bool withFreeTrial = false, System.Action onComplete = null, int? lessonIndex = null, int? adIndex = null, string adId = null)
	{
		// The account-creation callback repeats Buy with the same arguments, so the whole flow,
		// including this check, runs again.
		if (SingletonBehaviour<ProfileManager>.Instance.IsDummyProfile)
		{
			AnalyticsManager.LogScreenDummyProfilePromptOpen("Shop item " + ID);
			CreateAccountMenuPage.Show(delegate
			{
				Buy(source, withFreeTrial, onComplete, lessonIndex, adIndex, adId);
			});
			return;
		}
		// Stored only after the dummy check, so the repeated call is the one that records it.
		this.onComplete = onComplete;

		var properties = new Dictionary<string, object>();
		var plan = SubscriptionProductInfo.FromProductId(ID);

		// Unknown product ids end the purchase with no analytics, tracking or UI.
		if (plan == null)
		{
			return ;
		}

		string planName;
		// The reported plan name is rebuilt from the period and the all-instruments flag rather
		// than taken from ID; any other period also ends the purchase silently.
		switch (plan.SubscriptionPeriod)
		{
			case SubscriptionProductInfo.Period.Monthly:
				planName = SubscriptionProductInfo.GetMonthlyId(plan.ForAllInstruments);
				break;
			case SubscriptionProductInfo.Period.Yearly:
				planName = SubscriptionProductInfo.GetYearlyId(plan.ForAllInstruments);
				break;
			case SubscriptionProductInfo.Period.Weekly:
				planName = SubscriptionProductInfo.GetWeeklyId(plan.ForAllInstruments);
				break;
			default:
				return;
		}

		properties["plan"] = planName;
		if (source != null)
		{
			properties.Add("Plan Clicked Source", source);
		}
		properties.Add("Plan Clicked Lesson", PrivarenSettings.CurrentLessonNumber);
		properties.Add("Premium", SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.IsSubscriptionActive());
		Analytics.TrackEvent("Plan Clicked", properties, true, true);

		FacebookImpl.Instance().InitiatedCheckout(planName);

		KochavaUnity.Tracker.SendEvent("Plan Clicked", string.Empty);

		// A new purchase is started when there is no active subscription, or when the active one
		// cannot be upgraded; only an active, upgradable subscription leads to the upgrade page.
		var current = SingletonBehaviour<ProfileManager>.Instance.Current;
		if (!current.Subscription.IsSubscriptionActive() || !current.Subscription.IsUpgradableSubscription())
		{
			BuyNewSubscription(withFreeTrial, lessonIndex, adIndex, adId, source);
			return;
		}
		UpgradeSubscription(ID);
	}

	void BuyNewSubscription(bool withFreeTrial, int? lessonIndex, int? adIndex, string adId, string source)
	{
		// ShopItem is not a MonoBehaviour, so the coroutine is run on CoroutineRunner.
		CoroutineRunner.Instance.StartCoroutine(OpenProtonPaymentMenu(lessonIndex, adIndex, adId, source, withFreeTrial));
	}

	void UpgradeSubscription(string planId)
	{
		DictionaryData properties = new DictionaryData(false);
		properties["plan"] = planId;
		AccountWebPage.Open(AccountWebPage.PageType.UpgradeSubscription, properties);
	}

	/// <summary>
	/// The free-trial page is chosen only when a trial was requested and the profile has not
	/// started one; otherwise the regular purchase page opens.
	/// </summary>
	void SetupSubscription(string planId, string currencyCode, bool withFreeTrial, int? lessonIndex, int? adIndex, string adId, string source)
	{
		DictionaryData properties = new DictionaryData(false);
		SetupLessonAdProperties(properties, lessonIndex, adIndex, adId, source);
		properties["plan"] = planId;
		properties["currency"] = currencyCode;
		properties["instrument"] = InstrumentEx.ApiString(ProfileManager.CurrentInstrument);
		AccountWebPage.PageType @event = (withFreeTrial && !SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.FreeTrialStarted) ? AccountWebPage.PageType.FreeTrial : AccountWebPage.PageType.PurchaseSubscription;

		AccountWebPage.Open(@event, properties);
	}

	/// <summary>
	/// Lesson and ad values are written only when present, while source is written even when null.
	/// </summary>
	void SetupLessonAdProperties(DictionaryData properties, int? lessonIndex, int? adIndex, string adId, string source)
	{
		if (lessonIndex.HasValue)
		{
			properties["lessonIndex"] = lessonIndex.Value;
		}
		if (adIndex.HasValue)
		{
			properties["adIndex"] = adIndex.Value;
		}
		if (adId != null)
		{
			properties["adId"] = adId;
		}
		properties["source"] = source;
	}

	IEnumerator OpenProtonPaymentMenu(int? lessonIndex, int? adIndex, string adId, string source, bool withFreeTrial = false)
	{
		// Forces portrait, then waits half a second before showing the payment menu.
		Screen.orientation = ScreenOrientation.Portrait;

		yield return new WaitForSeconds(0.5f);

		AndroidPaymentUI.SetupAndShowPaymentMenu(this, lessonIndex, adIndex, adId, source, withFreeTrial);
	}

	/// <summary>
	/// Hands the stored completion callback on; the premium variant below passes true instead of
	/// false and shows its own menu.
	/// </summary>
	void PurchaseCompleted()
	{
		shop.AXSYBfB(false);
		purchaseFlow.dcDJZCA(onComplete);
	}

	void PurchasePremiumCompleted()
	{
		shop.AXSYBfB(true);
		PremiumPurchasedMenu.Show(onComplete);
	}

	/// <summary>
	/// Failure records an analytics event and shows an error popup, while cancellation below only
	/// logs.
	/// </summary>
	void PurchaseFailed()
	{
		Debug.Log("ShopMenu - PurchaseFailed()");
		Analytics.TrackEvent("Payment Failed", null, true, true);
		GenericErrorPopup.Show("Purchase failed");
	}

	void PurchaseCancelled()
	{
		Debug.Log("ShopMenu - PurchaseCancelled()");
	}
}
