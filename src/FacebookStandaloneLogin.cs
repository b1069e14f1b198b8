/*
 * Signs a user in from a standalone build by sending them to a browser login page and polling the
 * server for the outcome. Login saves the three callbacks and asks the server for a login token.
 * With a token, the website's login page opens and a coroutine starts polling. Each poll's reply
 * arrives asynchronously and moves the shared status field. After each two-second wait the
 * coroutine reads that field and ends with success, cancellation, timeout or a failure because a
 * session already exists. Init and Logout only set flags and report success.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Privaren;
using BestHTTP;

public class FacebookStandaloneLogin: FacebookServiceBase
{
	// Saved callbacks in one request	
	private System.Action succeededCallback = null;
	private System.Action cancelledCallback = null;
	private System.Action<string> failedCallback = null;

	// Polling status (state machine)
	private enum PollingStatus
	{
		NotPolling, PollingForAuthentication, AuthenticationOk, AuthenticationOkSignupNeeded, PollingCancelled, LogoutNeeded
	}
	/// <summary>
	/// Written by OnPollingResponse and CancelLogin and read by the polling coroutine; only
	/// PollingForAuthentication keeps the loop running.
	/// </summary>
	private PollingStatus authenticationPollingStatus = PollingStatus.NotPolling;

	// Login result
	private Dictionary <string, object> userInfo = new Dictionary <string, object>();
	private string facebookToken = string.Empty;

	public override bool IsInitialized { get; protected set; }
	public override bool IsSignedIn { get; protected set; }


	/// <summary>
	/// A later call replaces the saved callbacks, so only the latest caller is notified.
	/// </summary>
	public override void Login(System.Action onSucceeded, System.Action<string> onFailed, System.Action onCancelled) {

		// Save callbacks
		this.succeededCallback = onSucceeded;
		this.failedCallback = onFailed;
		this.cancelledCallback = onCancelled;

		// Init login and getting login URL
		new ApiRequest("/facebook/standalone/login/init", HTTPMethods.Post, null, true).Execute <LoginInitResponse>(OnFacebookLoginInitCompleted);
	}

	/// <summary>
	/// A failed request and an empty token both report failure with a null message, so callers
	/// cannot tell them apart.
	/// </summary>
	private void OnFacebookLoginInitCompleted(ApiResponse <LoginInitResponse> response) {
	    if (!response.IsSuccess) {
	        if (this.failedCallback != null) this.failedCallback(null);
	        return;
	    }

	    if (string.IsNullOrEmpty(response.Data.Token)) {
	        if (this.failedCallback != null) this.failedCallback(null);
	        return;
	    }

	    // Open a Facebook login page
	    Application.OpenURL(ApiAddresses.WebSiteAddress + "/facebooklogin?t=" + response.Data.Token);

	    // Start polling login result
	    SingletonBehaviour<ScriptRunner>.Instance.StartCoroutine(PollLoginToken(response.Data.Token));
	}


	private IEnumerator PollLoginToken(string loginToken) {

		// Enable polling after getting authentication URL
		authenticationPollingStatus = PollingStatus.PollingForAuthentication;

		// Poll authentication status every 2s for 900s = 15min
		int remainingSeconds = 900;

		// Each round sends a check without waiting for its reply, and a reply that lands during
		// the wait is seen after it. The success states end the loop here and skip the three exit
		// checks below.
		while (authenticationPollingStatus == PollingStatus.PollingForAuthentication) {
			var request = new ApiRequest ("/facebook/standalone/login/check", HTTPMethods.Post, null, true);
			request.AddParameter ("login_token", loginToken);
			request.Execute <LoginCheckResponse>(OnPollingResponse);

			yield return new WaitForSeconds(2);
			// This reaches 0 after 450 rounds. The timeout branch fails only while the status is
			// still polling, so a success reported in the last round still wins.
			remainingSeconds -= 2;

			// A cancel set by CancelLogin is noticed only here, up to two seconds later, and only
			// then does the cancel callback run.
			if (authenticationPollingStatus == PollingStatus.PollingCancelled) {
				// Cancelled
				if (this.cancelledCallback != null) this.cancelledCallback();
				yield break;
			} else if (remainingSeconds <= 0 && authenticationPollingStatus == PollingStatus.PollingForAuthentication) {
				// Timeout
				if (this.failedCallback != null) this.failedCallback(null);
				yield break;
			} else if (authenticationPollingStatus == PollingStatus.LogoutNeeded)	{
				// We need to logout in the app before logging in here
				if (this.failedCallback != null) this.failedCallback("A user session is set already");
				yield break;
			}
		}

		// Reset state
		this.authenticationPollingStatus = PollingStatus.NotPolling;

		// Login success
		IsSignedIn = true;
		// AuthenticationOk and AuthenticationOkSignupNeeded both end here in the same way; the
		// signup flag is not passed to the callback.
		if (this.succeededCallback != null) this.succeededCallback();
	}

	/// <summary>
	/// A failed request, or an invalid reply without the logout flag, leaves the status unchanged,
	/// so the coroutine sends another check.
	/// </summary>
	private void OnPollingResponse(ApiResponse <LoginCheckResponse> response) {
		if (response.IsSuccess) {

			if (response.Data.Valid) {
				// Login correct
				facebookToken = response.Data.FacebookToken;
				this.userInfo["email"] = response.Data.FacebookEmail;
				this.userInfo["name"] = response.Data.FacebookName;
				if (response.Data.SignupNeeded) {
					authenticationPollingStatus = PollingStatus.AuthenticationOkSignupNeeded;
				} else {
					authenticationPollingStatus = PollingStatus.AuthenticationOk;
				}
			} else if (response.Data.LogoutNeeded)	{
				authenticationPollingStatus = PollingStatus.LogoutNeeded;
			}
		}
		// Allowing continue polling
	}

	// Login User Properties
	public override string GetEmail() {
		return this.userInfo.ContainsKey("email")? (string)this.userInfo["email"] : null;
	}
	public override string GetUsername() {
		return this.userInfo.ContainsKey("name") ? (string)this.userInfo["name"] : null;
	}
	public override string GetId() {
		return this.userInfo.ContainsKey("id") ? (string)this.userInfo["id"] : null;
	}
	public override string GetToken ()
	{
		return facebookToken;
	}

	// Cancel login process (Note that this doesn't return any callback)
	public override void CancelLogin() { 
		// Only an active poll can be cancelled; in any other state this does nothing.
		if (authenticationPollingStatus == PollingStatus.PollingForAuthentication) {
			authenticationPollingStatus = PollingStatus.PollingCancelled;
		}
	}

	// Not implemented functions
	public override void LogPurchase(float amount, string currency = "USD", Dictionary <string, object> parameters = null) { }
	public override void AchievedLevel() { }
	public override void CompletedRegistration(string registrationMethod) { }
	public override void InitiatedCheckout(string contentId) { }

	public override void Init(System.Action onSucceeded, System.Action<string> onFailed) {
		IsInitialized = true;
		onSucceeded?.Invoke();
	}

	public override void Logout(System.Action onSucceeded, System.Action<string> onFailed) {
		IsSignedIn = false;
		onSucceeded?.Invoke();
	}

	public override void LogFreeTrial (bool endOfTrial) { }

	// Response init JSON object
	public class LoginInitResponse
	{
		/// <summary>
		/// This has no JsonProperty and relies on Json.NET's name matching, which ignores case by
		/// default when reading.
		/// </summary>
		public string Token { get; set; }
	}

	// Response polling JSON object
	public class LoginCheckResponse
	{
		public bool Valid { get; set; }

		/// <summary>
		/// Snake-case keys map onto the properties below; Valid is matched by name like Token.
		/// </summary>
		[JsonProperty("signup_needed")]
		public bool SignupNeeded { get; set; }

		[JsonProperty("logout_needed")]
		public bool LogoutNeeded { get; set; }

		[JsonProperty("facebook_token")]
		public string FacebookToken { get; set; }

		[JsonProperty("facebook_email")]
		public string FacebookEmail { get; set; }

		[JsonProperty("facebook_name")]
		public string FacebookName { get; set; }
	}
}
