/*
 * Reads from Pushwoosh the notification that launched or resumed the app, and routes its link
 * through DeepLinkRouter. The check runs once when the app is ready and again on each mobile
 * resume, where it also refreshes the push-enabled flag. The launch notification is cleared right
 * after reading so a link is not opened twice. A custom converter lifts id and link out of the
 * nested "u" object.
 */
using UnityEngine;
using UniRx;
using Newtonsoft.Json;
using System.Collections.Generic;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

public class PushNotificationsListener : MonoBehaviour
{
	public static bool ArePushEnabledOnDevice => true;

	private void Start()
	{
		// Initial push check
		DeepLinkRouter.IsAppReady.Subscribe(_ =>
		{
			ForwardDeepLinking();
		});
	}

	// Force a push update when the application goes into the foreground
	void OnApplicationPause(bool paused)
	{
		if (!PlatformDefines.Editor && PlatformDefines.Mobile)
		{
			if (!paused)
			{
				((IReactiveProperty<bool>)PushNotificationsManager.ArePushEnabled).Value = ArePushEnabledOnDevice;
				ForwardDeepLinking();
			}
		}
	}

	private static void ForwardDeepLinking()
	{
		string notificationData = string.Empty;

		notificationData = Pushwoosh.Instance.GetLaunchNotification();
		Pushwoosh.Instance.ClearLaunchNotification();
		OpenNotificationLink(notificationData);
	}

	// A notification the player opens takes the app to its link (the payload's "dl"); one without a link only brings the app back.
	internal static void OpenNotificationLink(string notificationData)
	{
		if (string.IsNullOrEmpty(notificationData))
		{
			return;
		}

		// A payload with neither top-level fields nor a "u" object yields a null DeepLink, so
		// nothing opens.
		PushNotificationData pushData = JsonConvert.DeserializeObject<PushNotificationData>(notificationData);

		if (!string.IsNullOrEmpty(pushData.DeepLink))
		{
			// Send new deep links to the game
			DeepLinkRouter.OpenLink(pushData.DeepLink, DeepLinkSource.Hyperlink);
		}
	}
}

[JsonConverter(typeof(PushNotificationJsonConverter))]
public class PushNotificationData
{
	//! Pushwoosh payload structure
	public string Id { get; set; }

	public string DeepLink { get; set; }
}

public class PushNotificationJsonConverter : CustomCreationConverter<PushNotificationData>
{
	public override PushNotificationData Create(System.Type type)
	{
		return new PushNotificationData();
	}

	public override object ReadJson(JsonReader reader, System.Type type, object existingValue, JsonSerializer serializer)
	{
		JObject jsonObject = JObject.Load(reader);
		PushNotificationData data = Create(type);

		// Top-level Id and DeepLink fields are filled first; values found under "u" then override
		// them.
		serializer.Populate(jsonObject.CreateReader(), data);

		if (jsonObject["u"] != null)
		{
			// Parsing into a dictionary reads id and dl whatever their JSON type, so a numeric id
			// 42 becomes "42".
			var jsonObjectDict = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonObject["u"].ToString());

			if (jsonObjectDict.TryGetValue("id", out object idValue) && idValue != null) data.Id = idValue.ToString();
			if (jsonObjectDict.TryGetValue("dl", out object dlValue) && dlValue != null) data.DeepLink = dlValue.ToString();
		}

		return data;
	}
}
