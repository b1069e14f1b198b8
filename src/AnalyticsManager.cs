/*
 * Turns app happenings (launch, start carousel and menus, login, signup, password reset,
 * attribution, push permission) into named analytics events, screen views and user properties.
 * Each method passes a small attribute dictionary, or null, to AnalyticsService. The two trailing
 * flags on LogEvent choose the outlets, and Track sets both. Most screen-open methods pair an
 * event with a LogScreen call under a shorter screen name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AnalyticsManager
{
	public static bool FirstSession { get; set; }

	/// <summary>An event with its attributes, to both outlets.</summary>
	public static void Track(string eventName, Dictionary<string, object> attributes)
	{
		AnalyticsService.LogEvent(eventName, attributes, true, true);
	}

	/// <summary>Keeps the latest value of a state parameter with the player's properties.</summary>
	public static void Update(AnalyticsStateParameter parameter, object value)
	{
		// The enum member's name, from ToString, becomes the property key, so renaming a member of
		// AnalyticsStateParameter changes the key that is sent. The null first argument goes to
		// SetUserProperties unchanged.
		AnalyticsService.SetUserProperties(null, new Dictionary<string, object> { { parameter.ToString(), value } });
	}

	/// <summary>A change of screen with its attributes.</summary>
	public static void TrackScreenChange(string screenName, Dictionary<string, object> attributes)
	{
		AnalyticsService.LogScreen(screenName, attributes);
	}

	public static void LogPrivarenLaunched()
	{
		// The same event is sent twice, with one outlet flag set each time. The first outlet gets
		// the first-play flag as a bool, the second gets its text form, for example "True". The
		// flag is read again for the second call instead of reusing isFirstTimePlay.
		bool isFirstTimePlay = PrivarenSettings.IsFirstTimePlay;
		AnalyticsService.LogEvent("Privaren Launched", new Dictionary<string, object>
		{
			{
				"Privaren Launched First Time",
				isFirstTimePlay
			}
		}, true, false);
		AnalyticsService.LogEvent("Privaren Launched", new Dictionary<string, object>
		{
			{
				"Privaren Launched First Time",
				PrivarenSettings.IsFirstTimePlay.ToString()
			}
		}, false, true);
	}

	public static void LogPrivarenLaunchAborted(string reason)
	{
		AnalyticsService.LogEvent("Privaren Launch Aborted", new Dictionary<string, object>
		{
			{
				"Privaren Launch Aborted Reason",
				reason
			}
		}, true, true);
	}

	public static void LogScreenStartCarouselOpen(int page)
	{
		// The page number goes as an int to the second outlet only, and again with the screen
		// view.
		AnalyticsService.LogEvent("Start Carousel Opened", new Dictionary<string, object>
		{
			{
				"Start Carousel Page",
				page
			}
		}, false, true);
		AnalyticsService.LogScreen("Start Carousel", new Dictionary<string, object>
		{
			{
				"Start Carousel Page",
				page
			}
		});
	}

	public static void LogScreenStartUpMenuOpen()
	{
		string value = string.Empty;
		// Reports the key of the single enabled feature toggle. With none enabled, or with two or
		// more, the attribute stays an empty string. For example, one enabled feature keyed "A"
		// sends "A", while enabled "A" and "B" send empty.
		List<FeatureToggles.Feature> enabledFeatures = (from feature in FeatureToggles.AllFeatures.Values
		where feature.IsEnabled
		select feature).ToList<FeatureToggles.Feature>();
		if (enabledFeatures.Count == 1)
		{
			value = enabledFeatures.First<FeatureToggles.Feature>().Key;
		}
		AnalyticsService.LogEvent("Start Up Menu Opened", new Dictionary<string, object>
		{
			{
				"Start Up Menu Tests",
				value
			}
		}, false, true);
		AnalyticsService.LogScreen("Start Up Menu", new Dictionary<string, object>
		{
			{
				"Start Up Menu Tests",
				value
			}
		});
	}

	public static void LogLoginAttempt(string source)
	{
		Dictionary<string, object> customAttributes = new Dictionary<string, object>
		{
			{
				"Provider",
				source
			}
		};
		AnalyticsService.LogEvent("Login Started", customAttributes, true, true);
	}

	public static void LogLoginProcessResult(string source, string result)
	{
		// Also writes the provider and result to the Unity console before the event is sent.
		UnityEngine.Debug.Log(source + " login result: " + result);
		Dictionary<string, object> customAttributes = new Dictionary<string, object>
		{
			{
				"Provider",
				source
			},
			{
				"Login Result",
				result
			}
		};
		AnalyticsService.LogEvent("Login Finished", customAttributes, true, true);
	}

	public static void LogScreenLoginMenuOpen()
	{
		AnalyticsService.LogEvent("Login Menu Opened", null, false, true);
		AnalyticsService.LogScreen("Login Menu", null);
	}

	public static void LogScreenSignupMenuOpen(string comesFrom)
	{
		Dictionary<string, object> customAttributes = new Dictionary<string, object>
		{
			{
				"From Menu",
				comesFrom
			}
		};
		AnalyticsService.LogEvent("Signup Menu Opened", customAttributes, false, true);
		// The From Menu attribute goes only with the event; the screen view is logged without
		// attributes.
		AnalyticsService.LogScreen("Signup Menu", null);
	}

	/// <summary>
	/// A new account was made; method says how ("signup" through the form, "link" through a
	/// linked provider).
	/// </summary>
	public static void RecordSignupSuccessful(string method)
	{
		AnalyticsService.LogEvent("Signup Successful", new Dictionary<string, object>
		{
			{
				"Signup Method",
				method
			}
		}, true, true);
	}

	public static void LogScreenDummyProfilePromptOpen(string method)
	{
		Dictionary<string, object> customAttributes = new Dictionary<string, object>
		{
			{
				"Method",
				method
			}
		};
		// Only an event is sent, under the name "Dummy profile updated"; no screen view is logged.
		AnalyticsService.LogEvent("Dummy profile updated", customAttributes, false, true);
	}

	public static void LogPlayButtonClick()
	{
		AnalyticsService.LogEvent("Play Now Pressed", null, false, true);
	}

	public static void LogScreenForgotPasswordOpen()
	{
		AnalyticsService.LogEvent("Forgot Password Opened", null, false, true);
		AnalyticsService.LogScreen("Forgot Password", null);
	}

	public static void LogResetPassAttempt()
	{
		AnalyticsService.LogEvent("Forgot Password Started", null, true, true);
	}

	public static void LogResetPassResult(string result)
	{
		AnalyticsService.LogEvent("Forgot Password Finished", new Dictionary<string, object>
		{
			{
				"Forgot Password Result",
				result
			}
		}, true, true);
	}

	public static void LogScreenSetUsernameOpen()
	{
		AnalyticsService.LogEvent("Set Username Opened", null, false, true);
		AnalyticsService.LogScreen("Set Username", null);
	}

	public static void LogScreenSetEmailOpen()
	{
		// Unlike the other screen-open methods here, this event goes to both outlets.
		AnalyticsService.LogEvent("Set Email Opened", null, true, true);
		AnalyticsService.LogScreen("Set Email", null);
	}

	public static void LogScreenAttributionOpen()
	{
		AnalyticsService.LogEvent("Attribution Opened", null, false, true);
		AnalyticsService.LogScreen("Attribution", null);
	}

	public static void LogAttribution(string elected)
	{
		AnalyticsService.LogEvent("Attribution Selected", new Dictionary<string, object>
		{
			{
				"Attribution Source",
				elected
			}
		}, true, true);
	}

	/// <summary>The player's answer to the push-notification permission prompt, with the screen it was asked from.</summary>
	public static void SendPushPermissionEvent(PushPermissionSource source, bool granted)
	{
		// Goes through Track, so the event reaches both outlets. The source is sent as the string
		// its ToAnalyticsName extension returns, and granted is sent as a bool.
		Track("Push Permission Asked", new Dictionary<string, object>
		{
			{ "Source", source.ToAnalyticsName() },
			{ "Granted", granted }
		});
	}
}
