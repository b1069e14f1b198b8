/*
 * Runs a shop page that switches between two pairs of products and, when the page closes without a
 * purchase, posts one request to an email service endpoint. Hide records whether a plan was bought
 * before closing, and ShowInstance resets that flag on every open, so Close acts on the outcome of
 * the current visit.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using UnityEngine;
using UnityEngine.UI;

public class ShopMenuPageHigherIosPrices : ShopMenuPage<ShopMenuPageHigherIosPrices>
{
	private const string FreeTrialAdvertisementEmailSentKey = "free_trial_advertisement_email_sent";

	public Text otherPlansButtonText;

	private bool planPurchased;

	public override void ShowOtherPlans()
	{
		List<Lvl4Product> products = ProductGroupManager.Products;
		// With fewer than four products the call does nothing: indices 0 and 1 fill the
		// current-instrument view, and indices 2 and 3 fill the all-instruments view.
		if (products.Count < 4)
		{
			return;
		}
		if (!OtherPlansShown)
		{
			UiItems[0].SetUI(products[2]);
			UiItems[1].SetUI(products[3]);
			otherPlansButtonText.text = "Get one instrument";
			paymentTitle.text = "GET PREMIUM ALL INSTRUMENTS";
		}
		else
		{
			UiItems[0].SetUI(products[0]);
			UiItems[1].SetUI(products[1]);
			otherPlansButtonText.text = "Get all instruments";
			paymentTitle.text = ("Get " + ProfileManager.CurrentInstrument.DisplayString() + " premium").ToUpper();
		}
		// The flag flips after the texts are set, so the next call swaps back.
		OtherPlansShown = !OtherPlansShown;
	}

	protected override void SetPaymentSlideTexts()
	{
		paymentTitle.text = ("Get " + ProfileManager.CurrentInstrument.DisplayString() + " premium").ToUpper();
	}

	protected override void ShowInstance(bool instantAnimation = false, Action onOpen = null)
	{
		base.ShowInstance(instantAnimation, onOpen);
		planPurchased = false;
	}

	public static void Hide(bool planPurchased)
	{
		if (!(Instance == null))
		{
			Instance.planPurchased = planPurchased;
			Instance.Close();
		}
	}

	protected override void Close()
	{
		// Once the stored key exists, the request is not sent again unless PlayerPrefs is cleared.
		if (!planPurchased && !PlayerPrefs.HasKey("free_trial_advertisement_email_sent"))
		{
			new UdefEmailService("/payment/mobile/advertise_cheaper_plans_for_ios_users", HTTPMethods.Post).Execute();
			PlayerPrefs.SetString("free_trial_advertisement_email_sent", "true");
		}
		base.Close();
	}
}
