/*
 * Wraps the Leanplum SDK for the game. Start runs once, chooses the production or development app
 * id and key from ApiAddresses, and starts the SDK. The SDK's variables are handed out as
 * VariableOverride wrappers, and tracking and user calls are passed through to the SDK. A
 * BehaviorSubject<bool> carries the sync state. It starts false, turns true on a successful start,
 * drops to false while a user change refreshes content, and turns true again when the refresh
 * ends. State gates the flow: Start only runs from Inactive, and user-change refreshes only happen
 * once Ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LeanplumSDK;
using UniRx;
using UnityEngine;
using Version = System.Version;

public static class LeanplumVariableSynchronizer
{
	const string AppId = "YOUR_LEANPLUM_APP_ID";
	const string DevelopmentAppId = "YOUR_LEANPLUM_DEVELOPMENT_APP_ID";
	const string SetApiUrl = "https://www.leanplum.com/api";
	const string ReleaseKey = "YOUR_LEANPLUM_PRODUCTION_KEY";
	const string DevelopmentKey = "YOUR_LEANPLUM_DEVELOPMENT_KEY";

	/// <summary>
	/// activeAppId and activeApiKey stay null until CrossPlatformDetection fills them during Start.
	/// </summary>
	static string activeAppId;
	static string activeApiKey;
	static string currentUserId;
	static bool shouldUpdateVariables;
	/// <summary>
	/// Starts false, and as a BehaviorSubject it replays its latest value to each new subscriber.
	/// </summary>
	static readonly BehaviorSubject<bool> VariablesSyncedSubject = new BehaviorSubject<bool>(false);
	public static LeanplumState State { get; private set; }

	public enum LeanplumState
	{
		Inactive,
		Ready,
		StartedWithError
	}

	/// <summary>
	/// Runs before any member of this class is used, so the native SDK is installed and State is
	/// Inactive before Start or any variable definition.
	/// </summary>
	static LeanplumVariableSynchronizer()
	{
		LeanplumFactory.SDK = new LeanplumNative();
		State = LeanplumState.Inactive;
	}

	/// <summary>
	/// Has no Take(1), unlike VariablesSynchronized, so it stays subscribed and fires again on
	/// every later sync and on every Tick call.
	/// </summary>
	public static UniRx.IObservable<Unit> VariablesChanged => VariablesSyncedSubject.WhereTrue().AsUnitObservable();

	public static UniRx.IObservable<Unit> VariablesSynchronized
	{
		get
		{
			// Inactive or StartedWithError gives callers an immediate Unit instead of waiting on
			// the subject.
			if (State != LeanplumState.Ready)
				return Observable.ReturnUnit();

			if (VariablesSyncedSubject.Value)
				return Observable.ReturnUnit();

			// Waits for the next true value and then completes, for example after SetUserId has
			// set the subject to false.
			return VariablesSyncedSubject.WhereTrue().Take(1).AsUnitObservable();
		}
	}

	public static void Start()
	{
		// A second call, or a call after a failed start, does nothing.
		if (State != LeanplumState.Inactive)
			return;

		// Empties the registry that each VariableOverride constructor adds itself to.
		LeanplumVariableRegistry.Reset();
		UtilsProvider.Utils = new UnityUtils();

		var appVersion = AppVersionInfo.GetVersion();
		if (appVersion != null)
			LeanplumCore.SetAppVersion(appVersion.ToString());

		// Must run before the two SetAppId calls below, because they read the fields it sets.
		CrossPlatformDetection();

		LeanplumRequest.SetAppId(activeAppId, activeApiKey);
		LeanplumCore.SetAppIdAndKey(activeAppId, activeApiKey);
		LeanplumCore.SetGcmSenderId("YOUR_FCM_SENDER_ID");
		LeanplumCore.SetDeviceId(SystemInfo.deviceUniqueIdentifier);
		// StartCallback runs when start finishes and moves State out of Inactive.
		LeanplumCore.Start(StartCallback);
	}

	static void CrossPlatformDetection()
	{
		if (ApiAddresses.IsUsingProductionApi)
		{
			activeAppId = AppId;
			activeApiKey = ReleaseKey;
		}
		else
		{
			activeAppId = DevelopmentAppId;
			activeApiKey = DevelopmentKey;
		}
	}

	/// <summary>
	/// On failure the subject stays false, but VariablesSynchronized still returns at once because
	/// State is not Ready.
	/// </summary>
	static void StartCallback(bool success)
	{
		State = success ? LeanplumState.Ready : LeanplumState.StartedWithError;

		if (success)
		{
			VariablesSyncedSubject.OnNext(true);
		}
		else
		{
			Debug.LogError("Failed to start Leanplum");
		}
	}

	/// <summary>
	/// Casts each variant to a dictionary and reads its "id" entry. A non-dictionary variant, a
	/// missing key, a null id or null variants throws, so the whole call returns an empty array,
	/// not a partial list. ToArray runs inside the try, so errors from the lazy Selects are caught
	/// too.
	/// </summary>
	public static string[] GetActiveVariantIds()
	{
		try
		{
			var variants = LeanplumCore.Variants();
			return variants.Select(v => { Dictionary<string, object> dict = (Dictionary<string, object>) v; return dict; })
						   .Select(dictionary => dictionary["id"])
						   .Select(id => id.ToString())
						   .ToArray();
		}
		catch (Exception e)
		{
			Debug.LogError("Failed to get variants: " + e.Message);
			return new string[0];
		}
	}

	/// <summary>
	/// Each overload defines the variable with its default and wraps it, and the wrapper's
	/// constructor registers it in LeanplumVariableRegistry.
	/// </summary>
	public static VariableOverride<bool> CreateVariable(string varName, bool defaultValue)
	{
		return new VariableOverride<bool>(Var.DefineBool(varName, defaultValue));
	}

	public static VariableOverride<string> CreateVariable(string varName, string defaultValue)
	{
		return new VariableOverride<string>(Var.DefineString(varName, defaultValue));
	}

	public static VariableOverride<int> CreateVariable(string varName, int defaultValue)
	{
		return new VariableOverride<int>(Var.DefineInt(varName, defaultValue));
	}

	public static VariableOverride<float> CreateVariable(string varName, float defaultValue)
	{
		return new VariableOverride<float>(Var.DefineFloat(varName, defaultValue));
	}

	public static VariableOverride<Dictionary<string, object>> CreateVariableWithDictionaryObject(
		string varName,
		Dictionary<string, object> defaultValue)
	{
		return new VariableOverride<Dictionary<string, object>>(Var.DefineDictionaryObject(varName, defaultValue));
	}

	public static VariableOverride<Dictionary<string, string>> CreateVariableWithDictionaryString(
		string varName,
		Dictionary<string, string> defaultValue)
	{
		return new VariableOverride<Dictionary<string, string>>(Var.DefineDictionaryString(varName, defaultValue));
	}

	public static VariableOverride<List<string>> CreateVariableWithListString(string varName, List<string> defaultValue)
	{
		return new VariableOverride<List<string>>(Var.DefineListString(varName, defaultValue));
	}

	public static VariableOverride<List<object>> CreateVariableWithListObject(string varName, List<object> defaultValue)
	{
		return new VariableOverride<List<object>>(Var.DefineListObject(varName, defaultValue));
	}

	/// <summary>
	/// Exceptions from the SDK are logged and not rethrown to the caller.
	/// </summary>
	public static void Track(string eventName, Dictionary<string, object> parameters)
	{
		try
		{
			LeanplumCore.Track(eventName, parameters);
		}
		catch (Exception e)
		{
			Debug.LogError("Failed to sent event: " + e.Message);
		}
	}

	public static void TrackCharge(string eventName, double amount, string currencyCode, IDictionary<string, object> parameters)
	{
		try
		{
			LeanplumCore.TrackPurchase(eventName, amount, currencyCode, parameters);
		}
		catch (Exception e)
		{
			Debug.LogError("Failed to sent event: " + e.Message);
		}
	}

	/// <summary>
	/// Uses the fixed event name Purchase and an empty currency code.
	/// </summary>
	public static void TrackCharge(double amount, IDictionary<string, object> parameters)
	{
		try
		{
			LeanplumCore.TrackPurchase("Purchase", amount, string.Empty, parameters);
		}
		catch (Exception e)
		{
			Debug.LogError("Failed to sent event: " + e.Message);
		}
	}

	/// <summary>
	/// Before Ready, only the SDK is told about the user and the subject is left alone. Once Ready,
	/// a non-empty id starts the refresh-and-location chain, while a null or empty id goes straight
	/// to a content refresh.
	/// </summary>
	public static void SetUserId(string userId, IDictionary<string, object> attributes = null)
	{
		LeanplumCore.SetUserId(userId, attributes);
		if (State == LeanplumState.Ready)
		{
			if (!string.IsNullOrEmpty(userId))
				UpdateVariablesWithNewUser(userId);
			else
				ClearPrevUserInformation();
		}

		currentUserId = userId;
	}

	public static void AdvanceToEvent(string eventName)
	{
		LeanplumCore.AdvanceTo(eventName);
	}

	/// <summary>
	/// Once Ready, this also forces a content update. Before that, only the attributes are set.
	/// </summary>
	public static void SetUserAttributes(IDictionary<string, object> attributes)
	{
		LeanplumCore.SetUserAttributes(attributes);
		if (State == LeanplumState.Ready)
		{
			LeanplumCore.ForceContentUpdate();
		}
	}

	public static void PollForUpdates()
	{
		LeanplumCore.PollForUpdates();
	}

	/// <summary>
	/// Pushes true without any refresh. VariableOverride calls this after setting an override so
	/// VariablesChanged subscribers read the values again.
	/// </summary>
	public static void Tick()
	{
		VariablesSyncedSubject.OnNext(true);
	}

	/// <summary>
	/// Posts setUserAttributes with the user id and four location fields set to "(detect)". Both
	/// the response and the error lead to ClearPrevUserInformation, so a second refresh follows
	/// whether or not the post succeeds.
	/// </summary>
	static void UpdateUserLocation(string userId)
	{
		var userAttributes = new Dictionary<string, string> {
			{ "userId", userId },
			{ "location", "(detect)" },
			{ "country", "(detect)" },
			{ "region", "(detect)" },
			{ "city", "(detect)" }
		};

		var lpEvent = LeanplumRequest.Post("setUserAttributes", userAttributes);
		// The chain continues when the post gets a response or an error. Until then the subject
		// stays false.
		lpEvent.Response += obj => ClearPrevUserInformation();
		lpEvent.Error += e => ClearPrevUserInformation();
		lpEvent.SendNow();
	}

	/// <summary>
	/// Order for a new user: subject false, refresh content, post the location attributes, refresh
	/// again, then subject true in UpdateCallback.
	/// </summary>
	static void UpdateVariablesWithNewUser(string userId)
	{
		VariablesSyncedSubject.OnNext(false);
		LeanplumCore.RefreshContent(() => UpdateUserLocation(userId));
	}

	/// <summary>
	/// Setting false first makes VariablesSynchronized wait until UpdateCallback marks the refresh
	/// done.
	/// </summary>
	static void ClearPrevUserInformation()
	{
		VariablesSyncedSubject.OnNext(false);
		LeanplumCore.RefreshContent(UpdateCallback);
	}

	static void UpdateCallback()
	{
		VariablesSyncedSubject.OnNext(true);
	}
}
