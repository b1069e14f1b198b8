/*
 * A purchasable plan read from the plans API, with amounts converted from hundredths after
 * deserialization. Purchase maps the plan to its API string, logs the click to analytics, then
 * starts a coroutine that switches to portrait, waits half a second and opens the Android payment
 * menu. The stored onPurchased callback is passed to the premium screen by the success handler,
 * which also hides the shop pages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using Newtonsoft.Json;
using UnityEngine;

public class ShopProduct
{
    private Action onPurchased;

    [JsonProperty("id")]
    public string ID { get; private set; }

    [JsonProperty("amount")]
    public float TotalAmount { get; private set; }

    [JsonProperty("mprice")]
    public float MonthlyAmount { get; private set; }

    [JsonProperty("currency")]
    public string Currency { get; private set; }

    /// <summary>
    /// Json.NET calls this after filling the properties. Example: an amount of 11988 becomes
    /// 119.88.
    /// </summary>
    [System.Runtime.Serialization.OnDeserialized]
    public void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
    {
        TotalAmount /= 100f;
        MonthlyAmount /= 100f;
    }

	public void Purchase(string source = null, bool isOnboarding = false, Action onPurchased = null)
	{
		// Stored before the plan check, so it replaces any earlier callback even when Purchase
		// returns early.
		this.onPurchased = onPurchased;

		var parameters = new Dictionary<string, string>();

		var plan = SubscriptionPlan.FromId(ID);

		// An ID that SubscriptionPlan cannot resolve ends the purchase silently, with no analytics
		// or payment menu.
		if(plan == null) {
			return;
		}

		// The "plan" parameter is rebuilt from the period and the all-instruments flag, not copied
		// from ID.
		switch(plan.SubscriptionPeriod) {
		case SubscriptionPlan.ePeriod.Monthly:
			parameters["plan"] = SubscriptionPlan.GetApiStringForMonthly(plan.ForAllInstruments);
			break;

		case SubscriptionPlan.ePeriod.Yearly:
			parameters["plan"] = SubscriptionPlan.GetApiStringForYearly(plan.ForAllInstruments);
			break;

		case SubscriptionPlan.ePeriod.Weekly:
			parameters["plan"] = SubscriptionPlan.GetApiStringForWeekly(plan.ForAllInstruments);

			break;
		default:
			// Unsupported subscription period.
			return;
		}

		if (source != null) {
			parameters.Add("Plan Clicked Source", source);
		}

		var lessonNumber = PlaybackHistoryManager.CurrentLessonNumber;
		// The current lesson number is always sent, as a string.
		parameters.Add("Plan Clicked Lesson", lessonNumber.ToString());

		FirebaseAnalyticsInterface.LogEvent("Plan Clicked", "Shop", String.Empty, parameters);
		
		var analytics = FacebookAnalytics.Instance();
		if (analytics != null) {
			// parameters["plan"] always exists here, because every case that does not return sets
			// it.
			analytics.InitiatedCheckout(parameters["plan"]);
		}

		Kochava.FireEvent("Plan Clicked", String.Empty);
		Nanigans.Event_PlannedClick();

		StartPurchase(isOnboarding);
	}

	void StartPurchase(bool isOnboarding)
	{
		SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(ShowPaymentMenu());
	}

	IEnumerator ShowPaymentMenu()
	{
		// Switches to portrait, then allows half a second before the payment menu opens.
		Screen.orientation = ScreenOrientation.Portrait;

		yield return new WaitForSeconds(0.5f);

		AndroidPaymentUI.SetupAndShowPaymentMenu(ID, TotalAmount, MonthlyAmount, Currency);
	}

    /// <summary>
    /// Hides the shop pages instantly before showing the premium screen with the callback stored by
    /// Purchase.
    /// </summary>
    private void OnPurchaseSucceeded()
    {
        ShopManager.HideShopPages(true);
        PremiumPurchasedMenu.Show(onPurchased);
    }

    private void OnPurchaseFailed()
    {
        Debug.Log("ShopMenu - PurchaseFailed()");
        FirebaseAnalyticsInterface.LogEvent("Payment Failed", "Shop", String.Empty);
        GenericErrorPopup.Show("Purchase failed");
    }

    private void OnPurchaseCancelled()
    {
        Debug.Log("ShopMenu - PurchaseCancelled()");
    }
}
