/*
 * After a successful Pushwoosh registration, sends a Mixpanel engage update that links the current
 * profile ID to the device's Pushwoosh HWID. AttachPushHandlers must be called first to set up the
 * subscription. TagUserForPush then encodes a JSON payload into the query string and posts it,
 * only logging the outcome.
 */
using UnityEngine;
using UniRx;
using BestHTTP;
using System;
using System.Text;

public static class MixpanelHelper
{
	public static void AttachPushHandlers()
	{
		// Handle this notification that we have established a push link with a Mixpanel user ID
		PushNotificationState.OnPushwooshRegistrationSucceeded
			.Subscribe(_ => TagUserForPush(
				SingletonBehaviour<ProfileManager>.Instance.Current.Id,
				Pushwoosh.Instance.HWID));
	}

	// Use the relevant token, not anyone else's
	private const string TOKEN_PROD = "YOUR_MIXPANEL_PROD_TOKEN";
	private const string TOKEN_DEV = "YOUR_MIXPANEL_DEV_TOKEN";
	/// <summary>
	/// Chosen on every read, so the token follows the current API setting.
	/// </summary>
	private static string Token { get { return ScriptableGameSetting.IsUsingProductionApi ? TOKEN_PROD : TOKEN_DEV; } }

	// Raw endpoint string
	private const string ENGAGE_ENDPOINT_FORMAT = "https://api.mixpanel.com/engage/?data={0}";

	private static void TagUserForPush(string profileId, string iosDeviceId)
	{
		// $union merges the device ID into the profile's $ios_devices list instead of replacing
		// the list.
		string payload = "{\"$distinct_id\":\"" + profileId + "\","
			+ "\"$token\":\"" + Token + "\","
			+ "\"$union\":{\"$ios_devices\":[\"" + iosDeviceId + "\"]}}";

		// The JSON is Base64-encoded, and EscapeDataString percent-encodes any '+', '/' and '=' so
		// the value survives in the query.
		Uri uri = new Uri(string.Format(ENGAGE_ENDPOINT_FORMAT, Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(payload)))));

		HTTPRequest httpRequest = new HTTPRequest(uri, HTTPMethods.Post, (request, response) => {
			switch (request.State)
			{
				case HTTPRequestStates.Finished:
					Debug.Log($"[MixpanelHelper] Registration for push messages succeeded ({request.Uri})");
					break;
				case HTTPRequestStates.Error:
					Debug.LogWarning($"[MixpanelHelper] Registration for push messages failed ({request.Uri})");
					break;
			}
		});

		httpRequest.Send();
	}
}
