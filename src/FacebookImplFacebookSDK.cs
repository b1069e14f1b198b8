/*
 * Implements the Facebook operations on top of the Facebook Unity SDK. Login stores the three
 * callbacks, initializes the SDK if needed, activates the app and, unless a session already
 * exists, opens the read-permission login. A logged-in session then fetches email and name from
 * the Graph API, and only a successful fetch fires succeededCallback. The stored result feeds
 * GetEmail and GetName. The event-logging methods send app events tagged with the current
 * instrument.
 */
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

public class FacebookImplFacebookSDK : FacebookImpl
{
	private ResultCallback succeededCallback;
	private ResultCallback failedCallback;
	private ResultCallback cancelledCallback;
	private IDictionary<string, object> userInfo = new Dictionary<string, object>();

	public FacebookImplFacebookSDK()
	{
	}

	public override void ActivateApp()
	{
		// Initializes only when needed; if the SDK is already initialized, this call sends no
		// activation event.
		if (!FB.IsInitialized)
		{
			FB.Init(OnInitCompletedActivate, OnHideUnity);
		}
	}

	private void OnInitCompletedActivate()
	{
		FB.LogAppEvent("fb_mobile_activate_app");
	}

	public override void LogFreeTrial(bool allInstruments)
	{
		var parameters = new Dictionary<string, object>
		{
			["instrument"] = ProfileManager.CurrentInstrument.ApiString(),
			["allInstruments"] = allInstruments.ToString()
		};

		FB.LogAppEvent("fb_mobile_add_payment_info", null, parameters);
	}

	public override void LogPurchase(float priceValue, string currencyISO = "USD", Dictionary<string, object> purchaseParameters = null)
	{
		FB.LogPurchase(priceValue, currencyISO, purchaseParameters);
	}

	public override void CompletedRegistration(string registrationMethod)
	{
		var parameters = new Dictionary<string, object>
		{
			["fb_registration_method"] = registrationMethod,
			["instrument"] = ProfileManager.CurrentInstrument.ApiString(),
		};

		FB.LogAppEvent("fb_mobile_complete_registration", null, parameters);
	}

	public override void InitiatedCheckout(string plan)
	{
		var parameters = new Dictionary<string, object>
		{
			["instrument"] = ProfileManager.CurrentInstrument.ApiString(),
			["plan"] = plan,
		};

		FB.LogAppEvent("fb_mobile_initiated_checkout", null, parameters);
	}

	public override void AchievedLevel()
	{
		var parameters = new Dictionary<string, object>
		{
			["instrument"] = ProfileManager.CurrentInstrument.ApiString(),
		};

		FB.LogAppEvent("fb_mobile_level_achieved", null, parameters);
	}

	public override void Login(ResultCallback succeededCallback, ResultCallback failedCallback, ResultCallback cancelledCallback)
	{
		Debug.Log("Logging in to Facebook");

		// The callbacks are kept in fields because the SDK reports back later through
		// OnInitCompleted, LoginCallback and GetUserInfoCallback; a second Login call replaces
		// them.
		this.succeededCallback = succeededCallback;
		this.failedCallback = failedCallback;
		this.cancelledCallback = cancelledCallback;

		if (!FB.IsInitialized)
		{
			Debug.Log("Initializing Facebook");
			FB.Init(OnInitCompleted, OnHideUnity);
		}
		else
		{
			Debug.Log("ActivateApp Facebook");
			FB.ActivateApp();
			DoLogIn();
		}
	}

	public override void Logout()
	{
		if (FB.IsInitialized && FB.IsLoggedIn)
		{
			FB.LogOut();
		}
	}

	public override string GetEmail()
	{
		// Returns null until GetUserInfoCallback has stored a response that contains an email.
		if (userInfo.ContainsKey("email"))
		{
			return (string)userInfo["email"];
		}

		return null;
	}

	public override string GetName()
	{
		if (userInfo.ContainsKey("name"))
		{
			return (string)userInfo["name"];
		}

		return null;
	}

	public override string GetToken()
	{
		if (FB.IsLoggedIn)
		{
			return AccessToken.CurrentAccessToken.TokenString;
		}

		return null;
	}

	/// <summary>
	/// Only reports cancellation to the caller; it does not stop an SDK login or user-info request
	/// already in progress.
	/// </summary>
	public override void CancelLogin()
	{
		if (cancelledCallback != null)
		{
			cancelledCallback.Invoke();
		}
	}

	private void DoLogIn()
	{
		// An existing session skips the login dialog and goes straight to fetching user info.
		if (!FB.IsLoggedIn)
		{
			Debug.Log("DoLogIn: Not logged in. Logging in...");

			var perms = new List<string> { "public_profile", "email", "user_friends" };
			FB.LogInWithReadPermissions(perms, LoginCallback);
		}
		else
		{
			Debug.Log("DoLogIn: Already logged in");
			GetUserInfo();
		}
	}

	private void OnInitCompleted()
	{
		Debug.Log("OnInitCompleted Facebook");

		FB.ActivateApp();
		DoLogIn();
	}

	private void OnHideUnity(bool isUnityShown)
	{
	}

	private void LoginCallback(ILoginResult result)
	{
		// Decides by FB.IsLoggedIn rather than by the result, so any outcome that leaves no
		// session, including a dismissed dialog, is reported through failedCallback.
		if (FB.IsLoggedIn)
		{
			Debug.Log("LoginCallback: Logged in successfully to facebook!");
			GetUserInfo();
		}
		else
		{
			Debug.Log("LoginCallback: Login failed!\n" + result.RawResult);
			if (failedCallback != null)
			{
				failedCallback.Invoke();
			}
		}
	}

	private void GetUserInfo()
	{
		Debug.Log("GetUserInfo: Requesting user info");
		FB.API("me?fields=email,name", HttpMethod.GET, GetUserInfoCallback);
	}

	private void GetUserInfoCallback(IGraphResult result)
	{
		if (result.Error != null)
		{
			Debug.Log("GetUserInfoCallback: FB get user info failed: " + result);
			if (failedCallback != null)
			{
				failedCallback.Invoke();
			}

			return;
		}

		Debug.Log("GetUserInfoCallback: Got user info!");

		// Replaces the whole dictionary, so GetEmail and GetName return null for any field the
		// response leaves out.
		userInfo = result.ResultDictionary;

		if (succeededCallback != null)
		{
			succeededCallback.Invoke();
		}
	}
}
