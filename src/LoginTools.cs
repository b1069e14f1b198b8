/*
 * Drives account sign-up, login, linking, unlinking and logout against the parent API through
 * pluggable login providers: a Facebook account or the device's own identifier. Public entry
 * points store the chosen provider in a shared static field, then walk it through Init, a local
 * Login and a server request; callbacks report success together with an HTTP-style status. When
 * the server answers a provider login with 404, the flow falls through to a sign-up request built
 * from the provider's token and profile data. The Facebook provider is a lazily created singleton
 * that keeps the caller's success, failure and cancel callbacks until the SDK's asynchronous login
 * and profile query finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using Facebook.Unity;
using KochavaUnity;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class LoginTools
{
	public enum LoginType
	{
		Facebook,
		Device
	}

	/// <summary>
	/// Provider of the flow in progress, shared by every static path. Login, Link and Unlink set
	/// it; SignupWithForm, VerifyLogin, LogOut and a local login failure clear it. It is read again
	/// inside asynchronous callbacks, so starting a new flow before one finishes changes which
	/// provider those callbacks log and use.
	/// </summary>
	private static ILoginProvider loginProvider;
	private static ParentApiClient apiClient = new ParentApiClient ();
	/// <summary>
	/// When non-empty, every sign-up request carries this value as the group parameter.
	/// </summary>
	public static string DeveloperModeRequestForSignupGroup { get; set; }

	public static void SignupWithForm (string email, string username, string password, Action<GenericResponse> callback)
	{
		// With no provider, CancelLogin cancels only network requests, and the sign-up goes out
		// without a provider token.
		loginProvider = null;

		SendSignupRequest (
			email: email,
			password: password,
			username: username,
			callback: callback
		);
	}

	public static void Login (LoginType loginType, Action<bool, int> callback)
	{
		loginProvider = GetLoginProvider (loginType);

		// The callback gets true with the server status on login or fallback sign-up success,
		// (false, 400) on a local failure and (false, 0) on cancel.
		FacebookLogger.LogLoginStarted (loginProvider.ProviderName);
		LogInWithProvider (callback);
	}

	public static void Link (LoginType loginType, Action<bool, int> callback)
	{
		loginProvider = GetLoginProvider (loginType);

		LinkProviderToCurrentUser (callback);
	}

	public static void Unlink (LoginType loginType, Action<bool, int> callback)
	{
		loginProvider = GetLoginProvider (loginType);

		UnlinkProviderFromCurrentAccount (callback);
	}

	public static void VerifyLogin (Action<bool, int> callback)
	{
		loginProvider = null;

		apiClient.Execute<AuthenticatedResponse> (new ParentApiRequest ("/authenticated", HTTPMethods.Post), response => {
			// Succeeds only if the request succeeded and the server reports Authenticated; the
			// short-circuit keeps Data unread on failure, and the status is passed through either
			// way.
			callback?.Invoke (response.IsSuccess && response.Data.Authenticated, response.Status);
		});
	}

	public static void CancelLogin ()
	{
		// Network requests are cancelled first, then the provider's own login, which for Facebook
		// fires its stored cancel callback.
		apiClient.CancelRequests ();

		if (loginProvider != null) {
			loginProvider.CancelLogin ();
		}
	}

	public static void LoginAsUser (string username, Action<GenericResponse> callback)
	{
		var request = new ParentApiRequest ("/login/admin/as_user", HTTPMethods.Post);
		request.AddParameter ("usernameOrEmail", username);
		apiClient.Execute (request, callback);
	}

	private static void LogInWithProvider (Action<bool, int> callback)
	{
		// An uninitialized provider is initialized first and this method re-enters on success; an
		// init failure reports (false, 400).
		if (!loginProvider.IsInitialized) {
			loginProvider.Init (
				() => {
					LogInWithProvider (callback);
				},
				(message) => {
					callback (false, 400);
				}
			);
			return;
		}

		// Local success moves on to the server token check, while failure and cancel map to
		// statuses 400 and 0.
		loginProvider.Login (
			() => { //succeeded login, send request to api
				VerifyTokenWithAPI (callback);
			},
			(message) => { //failure callback
				FailLocalLogin (message, callback);
			},
			() => {
				CancelLocalLogin (callback);
			}
		);
	}

	private static void FailLocalLogin (string message, Action<bool, int> callback)
	{
		if (loginProvider != null) {
			FacebookLogger.Log (loginProvider.ProviderName, "Failed (local): " + message);
			// Clearing the provider here means a later CancelLogin only cancels network requests.
			loginProvider = null;
		}

		callback?.Invoke (false, 400);
	}

	private static void CancelLocalLogin (Action<bool, int> callback)
	{
		if (loginProvider != null) {
			FacebookLogger.Log (loginProvider.ProviderName, "Canceled (local)");
		}
		// Status 0 lets callers tell a user cancel from a failure (400); unlike FailLocalLogin,
		// the provider stays set.
		callback?.Invoke (false, 0);
	}

	private static void SignupWithProvider (Action<GenericResponse> callback)
	{
		// A Facebook sign-up sends only the token and leaves profile details to the server. Other
		// providers also pass their email, username and an empty password; for the device provider
		// all three are empty, so SendSignupRequest drops them and only the token remains.
		if (loginProvider is LoginProviderFacebook)
			SendSignupRequest (loginProvider: loginProvider, callback: callback);
		else
			SendSignupRequest (loginProvider.GetEmail (), string.Empty, loginProvider.GetUsername (), loginProvider, callback);
	}

	/// <summary>
	/// Each identity field is sent only when non-empty, so a null or empty value leaves its
	/// parameter out. Variant codes are joined with commas, e.g. codes A and B become "A,B".
	/// </summary>
	private static void SendSignupRequest (string email = null, string password = null, string username = null, ILoginProvider loginProvider = null, Action<GenericResponse> callback = null)
	{
		var apiRequest = new ParentApiRequest ("/signup", HTTPMethods.Post);

		if (!string.IsNullOrEmpty (email)) {
			apiRequest.AddParameter ("email", email);
		}
		if (!string.IsNullOrEmpty (username)) {
			apiRequest.AddParameter ("username", username);
		}
		if (!string.IsNullOrEmpty (password)) {
			apiRequest.AddParameter ("password", password);
		}
		if (loginProvider != null) {
			// The parameter name comes from the provider: fb_token for Facebook, device_token for
			// the device provider.
			apiRequest.AddParameter (loginProvider.ParTokenName, loginProvider.GetToken ());
		}
		if (!string.IsNullOrEmpty (DeveloperModeRequestForSignupGroup)) {
			apiRequest.AddParameter ("group", DeveloperModeRequestForSignupGroup);
		}
		apiRequest.AddParameter ("variants", string.Join (",", BucketValuesSupport.GetVariantCodes ()));
		apiRequest.AddParameter ("install_id", JsonStorage.InstallId);
		apiRequest.AddParameter ("identifier_vendor", AndroidPaymentUI.GetAndroidRDID ());

		AddPlatformToRequest (apiRequest);

		apiClient.Execute<SignupResponse> (apiRequest, response => {
			CompleteSignup (email, password, username, loginProvider, response, callback);
		});
	}

	private static void CompleteSignup (string email, string password, string username, ILoginProvider loginProvider, ParentApiResponse<SignupResponse> response, Action<GenericResponse> callback)
	{
		// Nulls become empty strings so the method checks and the stored user details below never
		// receive null.
		email = email ?? string.Empty;
		password = password ?? string.Empty;
		username = username ?? string.Empty;

		if (response.IsSuccess) {
			if (!string.IsNullOrEmpty (response.Data.Group)) {
				JsonStorage.Group = response.Data.Group;
			}

			var eventParams = new Dictionary<string, object> ();
			if (!string.IsNullOrEmpty (response.Data.Source)) {
				eventParams.Add ("source", response.Data.Source);
			}

			Tracker.SendEvent ("Account Created", string.Empty);

			// The method is chosen in order: email with password, then username with password,
			// then the provider's name. A form sign-up with email and password counts as Email
			// even when a username is also given. With none of these, the event has no method
			// entry.
			if (!string.IsNullOrEmpty (email) && !string.IsNullOrEmpty (password)) {
				eventParams.Add ("Account Created Method", "Email");
			} else if (!string.IsNullOrEmpty (username) && !string.IsNullOrEmpty (password)) {
				eventParams.Add ("Account Created Method", "Username");
			} else if (loginProvider != null) {
				var fbProvider = loginProvider as LoginProviderFacebook;
				// Only the Facebook provider records a registration event, and it passes the
				// literal string "null" when the server gave no source.
				fbProvider?.CompletedRegistration (string.IsNullOrEmpty (response.Data.Source) ? "null" : response.Data.Source);
				eventParams.Add ("Account Created Method", loginProvider.ProviderName);
			}

			JsonStorage.SetMixpanelUserId (response.Data.UserID);
			JsonStorage.SetMixpanelUserEmailAndUsername (response.Data.UserID, email, username, response.Data.Group);

			JsonStorage.LogToMixpanel ("Account Created", eventParams, false, true);
		} else {
			// On failure, any waiting screen is dismissed and all pending API requests are
			// cancelled before the caller sees the response.
			GenericWaitingScreen.StopWaiting (null);
			ParentApiRequest.CancelAll ();
		}

		callback?.Invoke (response);
	}

	private static void VerifyTokenWithAPI (Action<bool, int> callback)
	{
		// The token is omitted when empty, e.g. a Facebook provider whose SDK no longer reports a
		// logged-in user.
		var apiRequest = new ParentApiRequest (loginProvider.LoginURI, HTTPMethods.Post);
		var token = loginProvider.GetToken ();
		if (!string.IsNullOrEmpty (token)) {
			apiRequest.AddParameter ("access_token", token);
		}

		apiClient.Execute (apiRequest, response => {
			OnLoginResponse (response, callback);
		});
	}

	private static void OnLoginResponse (GenericResponse response, Action<bool, int> callback)
	{
		if (response.IsSuccess) {
			FacebookLogger.Log (loginProvider.ProviderName, "Success (login)");
			callback?.Invoke (true, response.Status);
		} else if (response.Status == 404) {
			// A 404 is treated as "no account for this provider identity yet", so the provider is
			// used to sign up instead and the sign-up status is reported.
			SignupWithProvider (signupResponse => {
				if (signupResponse.IsSuccess) {
					FacebookLogger.Log (loginProvider.ProviderName, "Success (sign up)");
					callback?.Invoke (true, signupResponse.Status);
				} else {
					FacebookLogger.Log (loginProvider.ProviderName, "Failed (signup): " + signupResponse.Message);
					callback?.Invoke (false, signupResponse.Status);
				}
			});
		} else {
			FacebookLogger.Log (loginProvider.ProviderName, "Failed (login): " + response.Message);
			callback?.Invoke (false, response.Status);
		}
	}

	private static void LinkProviderToCurrentUser (Action<bool, int> callback)
	{
		if (!loginProvider.IsInitialized) {
			// Init failures during linking report 403, unlike login's 400.
			loginProvider.Init (
				() => LinkProviderToCurrentUser (callback),
				(message) => callback (false, 403)
			);
			return;
		}

		// A provider that is not signed in locally logs in first, and this method re-enters on
		// success.
		if (!loginProvider.IsSignedIn) {
			loginProvider.Login (
				() => LinkProviderToCurrentUser (callback),
				(message) => FailLocalLogin (message, callback),
				() => CancelLocalLogin (callback)
			);
			return;
		}

		var apiRequest = new ParentApiRequest (loginProvider.LinkURI, HTTPMethods.Post);
		apiRequest.AddParameter ("access_token", loginProvider.GetToken ());

		apiClient.Execute (apiRequest, response => {
			LoginSuccessFailDfeult (response, callback);
		});
	}

	private static void UnlinkProviderFromCurrentAccount (Action<bool, int> callback)
	{
		if (!loginProvider.IsInitialized) {
			loginProvider.Init (
				() => UnlinkProviderFromCurrentAccount (callback),
				(message) => callback (false, 403)
			);
			return;
		}
		// The local provider session is ended before the server unlink, without waiting for or
		// checking the logout result.
		loginProvider.Logout (null, null);

		var apiRequest = new ParentApiRequest (loginProvider.UnlinkURI, HTTPMethods.Post);

		apiClient.Execute (apiRequest, response => {
			EditProviderSuccessFail (response, callback);
		});
	}

	private static void LoginSuccessFailDfeult (GenericResponse response, Action<bool, int> callback)
	{
		if (callback != null) {
			callback (response.IsSuccess, response.Status);
		}
	}

	private static void EditProviderSuccessFail (GenericResponse response, Action<bool, int> callback)
	{
		if (callback != null) {
			callback (response.IsSuccess, response.Status);
		}
	}

	private static void LogoutSuccessFailDfeult (GenericResponse response, Action<bool> callback)
	{
		// Pending requests and the default badge count are cleared whether or not the server
		// logout succeeded.
		ParentApiRequest.CancelAll ();
		CatRoomBanners.ClearDefaultBadgeCount ();

		if (callback != null) {
			callback (response.IsSuccess);
		}
	}

	/// <summary>
	/// Facebook returns the shared singleton, each Device request builds a new instance, and any
	/// other value gives null.
	/// </summary>
	public static ILoginProvider GetLoginProvider (LoginType loginType)
	{
		if (loginType == LoginType.Facebook)
			return LoginProviderFacebook.Instance;
		if (loginType == LoginType.Device)
			return new LoginProviderDevice ();
		return null;
	}

	public static string GetLoginProviderName (LoginType loginType)
	{
		return GetLoginProvider (loginType).ProviderName;
	}

	public static string GetAndroidDeviceId ()
	{
		return AndroidPaymentUI.GetAndroidRDID ();
	}

	public static void AddPlatformToRequest (ParentApiRequest request)
	{
		var version = BundleAccess.GetVersion ();

		request.AddParameter ("OS", SystemInfo.operatingSystem);
		request.AddParameter ("device_model", SystemInfo.deviceModel);
		request.AddParameter ("platform", PlatformDefines.Platform.ToString ());
		// Without a bundle version, the string n/a is sent.
		request.AddParameter ("game_version", version != null ? version.ToString () : "n/a");
		request.AddParameter ("identifier", GetAndroidDeviceId ());
		request.AddParameter ("ad_id", AndroidPaymentUI.GetAndroidRDID ());
		request.AddParameter ("uq_id", SystemInfo.deviceUniqueIdentifier);
	}

	public static void LogOut (Action<bool> callback)
	{
		// The Facebook session is ended locally only when the SDK is both initialized and logged
		// in, whichever provider was last used.
		if (LoginProviderFacebook.Instance.IsInitialized && LoginProviderFacebook.Instance.IsSignedIn) {
			LoginProviderFacebook.Instance.Logout (null, null);
		}

		loginProvider = null;

		var apiRequest = new ParentApiRequest ("/logout", HTTPMethods.Post);

		apiClient.Execute (apiRequest, response => {
			LogoutSuccessFailDfeult (response, callback);
		});
	}

	public static void CancelNetworkRequests ()
	{
		ParentApiRequest.CancelAll ();
	}

	/// <summary>
	/// Deserialized sign-up payload; user_id is mapped explicitly, while Group and Source bind by
	/// property name.
	/// </summary>
	private class SignupResponse
	{
		[JsonProperty ("user_id")]
		public string UserID { get; set; }

		public string Group { get; set; }

		public string Source { get; set; }
	}

	private class AuthenticatedResponse
	{
		public bool Authenticated { get; set; }
	}
}

/// <summary>
/// Device-identifier provider: it needs no setup, signs in immediately and uses the Android device
/// id from LoginTools as its token. It has no link, unlink or logout endpoints, and its email and
/// username are empty.
/// </summary>
public class LoginProviderDevice : ILoginProvider
{
	#region ILoginProvider implementation

	public bool IsSignedIn { get; private set; }

	public bool IsInitialized {
		get { return true; }
	}

	public string LoginURI {
		get { return "/login/device"; }
	}

	public string LogoutURI {
		get { return string.Empty; }
	}

	public string LinkURI {
		get { return string.Empty; }
	}

	public string UnlinkURI {
		get { return string.Empty; }
	}

	public string ProviderName {
		get { return "Device"; }
	}

	public string ParTokenName {
		get { return "device_token"; }
	}

	public void Init (Action callback, Action<string> failDfeult)
	{
		if (callback != null) callback ();
	}

	public void Login (Action callback, Action<string> failDfeult, Action cancelDfeult)
	{
		// IsSignedIn becomes true only here; Logout leaves it unchanged.
		IsSignedIn = true;
		if (callback != null) callback ();
	}

	public void Logout (Action callback, Action<string> failDfeult)
	{
		if (callback != null) callback ();
	}

	public void CancelLogin ()
	{
	}

	public string GetToken ()
	{
		return LoginTools.GetAndroidDeviceId ();
	}

	public string GetEmail ()
	{
		return string.Empty;
	}

	public string GetUsername ()
	{
		return string.Empty;
	}

	public string GetId ()
	{
		return string.Empty;
	}

	#endregion
}

/// <summary>
/// Holds the fixed Facebook endpoints and token name shared by implementations, plus abstract
/// analytics hooks; Instance creates the single LoginProviderFacebookImpl on first access and
/// reuses it after that.
/// </summary>
public abstract class LoginProviderFacebook : ILoginProvider
{
	private static LoginProviderFacebook instance;

	public abstract void LogPurchase (float resultAmount, string currency = "USD", Dictionary<string, object> eventParams = null);

	public abstract void LogFreeTrial (bool allInstruments);

	public abstract void AchievedLevel ();

	public abstract void CompletedRegistration (string registrationMethod);

	public abstract void InitiatedCheckout (string plan);

	#region ILoginProvider implementation

	public string LoginURI {
		get { return "/facebook/login"; }
	}

	public string LogoutURI {
		get { return "/facebook/logout"; }
	}

	public string LinkURI {
		get { return "/facebook/link"; }
	}

	public string UnlinkURI {
		get { return "/facebook/unlink"; }
	}

	public string ParTokenName {
		get { return "fb_token"; }
	}

	public abstract bool IsInitialized { get; protected set; }

	public abstract bool IsSignedIn { get; protected set; }

	#endregion

	#region ILoginProvider implementation

	public string ProviderName {
		get { return "Facebook"; }
	}

	public abstract void Init (Action callback, Action<string> failDfeult);

	public abstract void Login (Action callback, Action<string> failDfeult, Action cancelDfeult);

	public abstract void Logout (Action callback, Action<string> failDfeult);

	public abstract void CancelLogin ();

	public abstract string GetToken ();

	public abstract string GetEmail ();

	public abstract string GetUsername ();

	public abstract string GetId ();

	#endregion

	protected LoginProviderFacebook ()
	{
	}

	public static LoginProviderFacebook Instance {
		get {
			return instance ?? InitInstance ();
		}
	}

	private static LoginProviderFacebook InitInstance ()
	{
		instance = new LoginProviderFacebookImpl ();
		return instance;
	}
}

/// <summary>
/// Wraps the Facebook Unity SDK. A login stores the three callbacks in fields, then steps through
/// SDK init, the permission login and a Graph profile query before firing the success or failure
/// callback.
/// </summary>
public class LoginProviderFacebookImpl : LoginProviderFacebook
{
	private static readonly List<string> Permissions = new List<string> () { "public_profile", "email", "user_friends" };

	/// <summary>
	/// Set while the SDK login or profile query is in flight.
	/// </summary>
	private bool isLoggingIn;
	private Action succeededCallback;
	private Action cancelledCallback;
	private Action<string> failedCallback;
	private IDictionary<string, object> userInfo = new Dictionary<string, object> ();

	public override bool IsInitialized {
		get {
			return FB.IsInitialized;
		}
		protected set { }
	}

	public override bool IsSignedIn {
		get {
			return FB.IsLoggedIn;
		}
		protected set { }
	}

	public override void Init (Action callback, Action<string> failDfeult)
	{
		// On Android, pausing the app while a login is in flight is treated as a cancel.
		if (PlatformDefines.Android) {
			MainThreadDispatcher.OnApplicationPauseAsObservable ()
				.Where (isPaused => isPaused && isLoggingIn)
				.Subscribe (isPaused => {
					CancelLogin ();
				});
		}

		// FB.Init runs only when the SDK is not yet initialized; the callback fires after init
		// completes and the activation event is logged.
		if (!IsInitialized) {
			FB.Init (
				() => {
					OnInitCompletedActivate (callback);
				}
			);
		}
	}

	private void OnInitCompletedActivate (Action callback)
	{
		FB.LogAppEvent (AppEventName.ActivatedApp);
		if (callback != null) {
			callback ();
		}
	}

	public override void LogFreeTrial (bool allInstruments)
	{
		var eventName = AppEventName.AddedPaymentInfo;
		var eventParameters = new Dictionary<string, object> () {
			{ "instrument", InstrumentState.LegacyCurrentInstrument.ApiString () },
			{ "allInstruments", allInstruments.ToString () }
		};

		FB.LogAppEvent (eventName, null, eventParameters);
	}

	public override void LogPurchase (float resultAmount, string currency = "USD", Dictionary<string, object> eventParams = null)
	{
		FB.LogPurchase (resultAmount, currency, eventParams);
	}

	public override void CompletedRegistration (string registrationMethod)
	{
		var eventName = AppEventName.CompletedRegistration;
		var eventParameters = new Dictionary<string, object> () {
			{ AppEventParameterName.RegistrationMethod, registrationMethod },
			{ "instrument", InstrumentState.LegacyCurrentInstrument.ApiString () }
		};

		FB.LogAppEvent (eventName, null, eventParameters);
	}

	public override void InitiatedCheckout (string plan)
	{
		var eventName = AppEventName.InitiatedCheckout;
		var eventParameters = new Dictionary<string, object> () {
			{ "instrument", InstrumentState.LegacyCurrentInstrument.ApiString () },
			{ "plan", plan }
		};

		FB.LogAppEvent (eventName, null, eventParameters);
	}

	public override void AchievedLevel ()
	{
		var eventName = AppEventName.AchievedLevel;
		var eventParameters = new Dictionary<string, object> () {
			{ "instrument", InstrumentState.LegacyCurrentInstrument.ApiString () }
		};

		FB.LogAppEvent (eventName, null, eventParameters);
	}

	public override void Login (Action callback, Action<string> failDfeult, Action cancelDfeult)
	{
		Debug.Log ("Logging in to Facebook");

		// The callbacks are kept in fields because results arrive later through LoginCallback and
		// GetUserInfoCallback; a second Login before completion replaces them.
		succeededCallback = callback;
		failedCallback = failDfeult;
		cancelledCallback = cancelDfeult;

		if (!FB.IsInitialized) {
			Debug.Log ("Initializing Facebook");
			FB.Init (OnInitCompleted);
		} else {
			OnInitCompleted ();
		}
	}

	public override void Logout (Action callback, Action<string> failDfeult)
	{
		// Without an active SDK session, the fail callback receives a message instead.
		if (FB.IsInitialized && FB.IsLoggedIn) {
			FB.LogOut ();
			if (callback != null) {
				callback ();
			}
		} else if (failDfeult != null) {
			failDfeult ("Not logged in with Facebook");
		}
	}

	/// <summary>
	/// Profile fields come from the last successful Graph query; the result is null before that, or
	/// when the field was not returned.
	/// </summary>
	public override string GetEmail ()
	{
		if (userInfo.ContainsKey ("email"))
			return (string)userInfo ["email"];
		return null;
	}

	public override string GetUsername ()
	{
		if (userInfo.ContainsKey ("name"))
			return (string)userInfo ["name"];
		return null;
	}

	public override string GetToken ()
	{
		if (FB.IsLoggedIn) {
			// A token is available only while the SDK reports a logged-in user.
			return AccessToken.CurrentAccessToken.TokenString;
		}
		return null;
	}

	public override string GetId ()
	{
		if (userInfo.ContainsKey ("id"))
			return (string)userInfo ["id"];
		return null;
	}

	public override void CancelLogin ()
	{
		// Clears the in-flight flag and fires the stored cancel callback.
		isLoggingIn = false;
		if (cancelledCallback != null) {
			cancelledCallback ();
		}
	}

	private void DoLogIn ()
	{
		isLoggingIn = true;
		// An existing session that already granted email skips the permission dialog and goes
		// straight to the profile query.
		if (FB.IsLoggedIn && AccessToken.CurrentAccessToken.Permissions.Contains ("email")) {
			GetUserInfo ();
		} else {
			FB.LogInWithReadPermissions (Permissions, LoginCallback);
		}
	}

	/*
	 * INTERNAL IMPLEMENTATION
	 */

	private void OnInitCompleted ()
	{
		FB.ActivateApp ();
		DoLogIn ();
	}

	private void LoginCallback (ILoginResult result)
	{
		// Success is judged by the SDK's logged-in state, not by the result object, whose raw text
		// only goes into the failure message.
		if (FB.IsLoggedIn) {
			GetUserInfo ();
		} else {
			isLoggingIn = false;

			if (failedCallback != null) {
				failedCallback ("Login failed! " + result.RawResult);
			}
		}
	}

	private void GetUserInfo ()
	{
		// Asks the Graph API for the current user's email and name.
		FB.API ("me?fields=email,name", HttpMethod.GET, GetUserInfoCallback);
	}

	private void GetUserInfoCallback (IGraphResult result)
	{
		// The flag is cleared before either outcome, so a pause after this point no longer
		// triggers a cancel.
		isLoggingIn = false;

		if (result.Error != null) {
			if (failedCallback != null) {
				failedCallback ("FB get user info failed: " + result);
			}
		} else {
			// The whole result dictionary replaces userInfo, which the Get methods read by key.
			userInfo = result.ResultDictionary;

			if (succeededCallback != null) {
				succeededCallback ();
			}
		}
	}
}
