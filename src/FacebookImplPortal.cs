/*
 * Implements Facebook login through the game's own web API instead of the SDK. Login asks the
 * server for a one-time login token, opens the website's Facebook login page with that token in
 * the browser, and starts a coroutine that keeps asking the server whether the token has been
 * authenticated. OnPollingResponse stores the token, email and name and moves the shared polling
 * status out of PollingForAuthentication, which ends the loop; CancelLogin moves it to
 * PollingCancelled instead. The analytics methods and Logout do nothing here.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using BestHTTP;

public class FacebookImplPortal : FacebookImpl
{
	private enum AuthenticationPollingStatus
	{
		NotPolling = 0,
		PollingForAuthentication = 1,
		AuthenticationOk = 2,
		AuthenticationOkSignupNeeded = 3,
		PollingCancelled = 4,
	}

	public class FacebookLoginInitResponse
	{
		public string Token { get; set; }
	}

	public class FacebookLoginCheckResponse
	{
		public bool Valid { get; set; }
		[JsonProperty("signup_needed")]
		public bool SignupNeeded { get; set; }
		[JsonProperty("facebook_token")]
		public string FacebookToken { get; set; }
		[JsonProperty("facebook_email")]
		public string FacebookEmail { get; set; }
		[JsonProperty("facebook_name")]
		public string FacebookName { get; set; }
	}

	private ResultCallback succeededCallback;
	private ResultCallback failedCallback;
	private ResultCallback cancelledCallback;

	private AuthenticationPollingStatus authenticationPollingStatus = AuthenticationPollingStatus.NotPolling;

	private Dictionary<string, object> userInfo = new Dictionary<string, object>();
	private string facebookToken = string.Empty;

	public FacebookImplPortal()
	{
	}

	public override void Login(ResultCallback succeededCallback, ResultCallback failedCallback, ResultCallback cancelledCallback)
	{
		this.succeededCallback = succeededCallback;
		this.failedCallback = failedCallback;
		this.cancelledCallback = cancelledCallback;

		var request = new ApiRequest("/facebook/standalone/login/init", HTTPMethods.Post, null, true);

		request.Execute<FacebookLoginInitResponse>(OnFacebookLoginInitCompleted);
	}

	private void OnFacebookLoginInitCompleted(ApiResponse<FacebookLoginInitResponse> response)
	{
		if (!response.IsSuccess)
		{
			if (failedCallback != null)
			{
				failedCallback.Invoke();
			}
			return;
		}

		// A successful response without a token is treated as a failure, since there is nothing to
		// put in the login URL.
		if (string.IsNullOrEmpty(response.Data.Token))
		{
			if (failedCallback != null)
			{
				failedCallback.Invoke();
			}
			return;
		}

		var url = ApiAddresses.WebSiteAddress + "/facebooklogin?t=" + response.Data.Token;

		Application.OpenURL(url);

		// A coroutine needs a MonoBehaviour to run on, which this plain class is not, so it runs
		// on the ScriptRunner singleton.
		SingletonBehaviour<ScriptRunner>.Instance.StartCoroutine(PollLoginToken(response.Data.Token));
	}

	private IEnumerator PollLoginToken(string token)
	{
		authenticationPollingStatus = AuthenticationPollingStatus.PollingForAuthentication;
		// Seconds left before giving up: each pass waits 2 seconds and subtracts 2, so 900 allows
		// about 450 check requests, roughly 15 minutes.
		int timeout = 900;

		while (authenticationPollingStatus == AuthenticationPollingStatus.PollingForAuthentication)
		{
			var request = new ApiRequest("/facebook/standalone/login/check", HTTPMethods.Post, null, true);
			request.AddParameter("login_token", token);

			// The request is sent without waiting for its answer; the loop only sees the outcome
			// after the 2-second wait, through the status that OnPollingResponse sets.
			request.Execute<FacebookLoginCheckResponse>(OnPollingResponse);

			yield return new WaitForSeconds(2f);

			timeout -= 2;
			if (authenticationPollingStatus == AuthenticationPollingStatus.PollingCancelled)
			{
				if (cancelledCallback != null)
				{
					cancelledCallback.Invoke();
				}
				yield break;
			}
			// A timeout counts as a failure only if no response has finished authentication in the
			// meantime.
			if (timeout <= 0 && authenticationPollingStatus == AuthenticationPollingStatus.PollingForAuthentication)
			{
				if (failedCallback != null)
				{
					failedCallback.Invoke();
				}
				yield break;
			}
		}

		// Reached for both AuthenticationOk and AuthenticationOkSignupNeeded, so a needed signup
		// is still reported through succeededCallback.
		authenticationPollingStatus = AuthenticationPollingStatus.NotPolling;
		if (succeededCallback != null)
		{
			succeededCallback.Invoke();
		}
	}

	private void OnPollingResponse(ApiResponse<FacebookLoginCheckResponse> response)
	{
		// Failed requests and responses with Valid false leave the status unchanged, so polling
		// simply continues.
		if (response.IsSuccess && response.Data.Valid)
		{
			facebookToken = response.Data.FacebookToken;
			userInfo["email"] = response.Data.FacebookEmail;
			userInfo["name"] = response.Data.FacebookName;


			if (response.Data.SignupNeeded)
			{
				authenticationPollingStatus = AuthenticationPollingStatus.AuthenticationOkSignupNeeded;
			}
			else
			{
				authenticationPollingStatus = AuthenticationPollingStatus.AuthenticationOk;
			}
		}
	}

	public override void Logout()
	{
	}

	public override string GetEmail()
	{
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
		return facebookToken;
	}

	public override void CancelLogin()
	{
		// Only an active poll can be cancelled; the coroutine notices the change after its current
		// 2-second wait and then calls cancelledCallback.
		if (authenticationPollingStatus == AuthenticationPollingStatus.PollingForAuthentication)
		{
			authenticationPollingStatus = AuthenticationPollingStatus.PollingCancelled;
		}
	}

	public override void LogPurchase(float priceValue, string currencyISO = "USD", Dictionary<string, object> purchaseParameters = null)
	{
	}

	public override void AchievedLevel()
	{
	}

	public override void CompletedRegistration(string registrationMethod)
	{
	}

	public override void InitiatedCheckout(string plan)
	{
	}

	public override void ActivateApp()
	{
	}

	public override void LogFreeTrial(bool allInstruments)
	{
	}

}
