/*
 * Declares the shared Facebook operations (login, analytics events, reading token, email and name)
 * and hands out one shared instance through a lazy static getter.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public abstract class FacebookImpl
{
	public delegate void ResultCallback();

	public abstract void Login(ResultCallback succeededCallback, ResultCallback failedCallback, ResultCallback cancelledCallback);

	public virtual void CancelLogin()
	{
	}

	public abstract void Logout();

	public abstract void LogPurchase(float priceValue, string currencyISO = "USD", Dictionary<string, object> purchaseParameters = null);

	public abstract void LogFreeTrial(bool allInstruments);

	public abstract void AchievedLevel();

	public abstract void CompletedRegistration(string registrationMethod);

	public abstract void InitiatedCheckout(string plan);

	public abstract void ActivateApp();

	public abstract string GetToken();

	public abstract string GetEmail();

	public abstract string GetName();

	[NonSerialized]
	private static FacebookImpl instance;

	/// <summary>
	/// Creates the instance on the first call and returns that same object afterwards; the getter
	/// constructs FacebookImplFacebookSDK, so callers get the SDK-backed version.
	/// </summary>
	public static FacebookImpl Instance()
	{
		if (instance == null)
		{
			instance = new FacebookImplFacebookSDK();
		}

		return instance;
	}
}
