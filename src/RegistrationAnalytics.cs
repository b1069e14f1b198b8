using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Class containing all analytics events for the registration flow.
/// </summary>
public static class RegistrationAnalytics
{
	/// <summary>
	/// Was registration done in the very first session.
	/// </summary>
	public static bool FirstSession { get; set; }

	/// <summary>
	/// Sends the event when Privaren is launched.
	/// </summary>
	public static void AppLaunched()
	{
		// bool.ToString sends "True" or "False".
		var dict = new Dictionary<string, string>
		{
			{ "Privaren Launched First Time", GameSettings.IsFirstTimePlay.ToString()}
		};
		// Event names and property keys are the identifiers sent; changing one sends a differently
		// named event.
		AnalyticsManager.TrackEvent("Privaren Launched", "Registration", string.Empty, dict, true, true);
	}

	/// <summary>
	/// Sends the event when Privaren launch is aborted [DEVELOPMENT].
	/// </summary>
	/// <param name="reason"></param>
	public static void AppLaunchAborted(string reason)
	{
		var dict = new Dictionary<string, string>
		{
			{ "Privaren Launch Aborted Reason", reason }
		};
		// Filed under "Game" rather than "Registration", unlike the other events here.
		AnalyticsManager.TrackEvent("Privaren Launch Aborted", "Game", string.Empty, dict, true, true);
	}

	/// <summary>
	/// Sends the event when Start Carousel is opened.
	/// </summary>
	/// <param name="page"></param>
	public static void StartCarouselOpened(int page)
	{
		var dict = new Dictionary<string, string>
		{
			{ "Start Carousel Page", page.ToString() }
		};
		// Screen-open events send both an event and a screen view with the same properties.
		AnalyticsManager.TrackEvent("Start Carousel Opened", "Registration", string.Empty, dict, false, true);
		AnalyticsManager.TrackScreen("Start Carousel", dict);
	}

	/// <summary>
	/// Sends the event when Start Up Menu is opened.
	/// </summary>
	public static void StartUpMenuOpened()
	{
		var testString = string.Empty;
		var tests = FeatureTests.AllFeatures.Values.Where(FeatureTests.IsEnabled).ToList();
		// A test name is reported only when exactly one feature test is enabled; with none or
		// several, e.g. two, the value is an empty string.
		if (tests.Count == 1)
		{
			testString = tests.First().Key;
		}
		var dict = new Dictionary<string, string>
		{
			{ "Start Up Menu Tests", testString }
		};
		AnalyticsManager.TrackEvent("Start Up Menu Opened", "Registration", string.Empty, dict, false, true);
		AnalyticsManager.TrackScreen("Start Up Menu", dict);
	}

	/// <summary>
	/// Sends the event when Facebook Login is Pressed.
	/// </summary>
	public static void FacebookLoginStarted()
	{
		// Events without properties pass null instead of a dictionary.
		AnalyticsManager.TrackEvent("Facebook Login Started", "Registration", string.Empty, null, true, true);
	}

	/// <summary>
	/// Sends the event when Facebook Login has finished.
	/// </summary>
	/// <param name="result"></param>
	public static void FacebookLoginFinished(string result)
	{
		var dict = new Dictionary<string, string>
		{ 
			{ "Facebook Login Result", result }
		};
		AnalyticsManager.TrackEvent("Facebook Login Finished", "Registration", string.Empty, dict, true, true);
	}

	/// <summary>
	/// Sends the event when the login menu is opened.
	/// </summary>
	public static void LoginMenuOpened()
	{
		AnalyticsManager.TrackEvent("Login Menu Opened", "Registration", string.Empty, null, false, true);
		AnalyticsManager.TrackScreen("Login Menu", null);
	}

	/// <summary>
	/// Sends the event when the signup menu is opened.
	/// </summary>
	public static void SignupMenuOpened()
	{
		AnalyticsManager.TrackEvent("Signup Menu Opened", "Registration", string.Empty, null, false, true);
		AnalyticsManager.TrackScreen("Signup Menu", null);
	}

	/// <summary>
	/// Sends the event when the forgot password menu is opened.
	/// </summary>
	public static void ForgotPasswordOpened()
	{
		AnalyticsManager.TrackEvent("Forgot Password Opened", "Registration", string.Empty, null, true, true);
		AnalyticsManager.TrackScreen("Forgot Password", null);
	}

	/// <summary>
	/// Sends the event when the forgot password action is triggered.
	/// </summary>
	public static void ForgotPasswordStarted()
	{
		AnalyticsManager.TrackEvent("Forgot Password Started", "Registration", string.Empty, null, true, true);
	}

	/// <summary>
	/// Sends the event when the forgot password action has finished.
	/// </summary>
	/// <param name="result"></param>
	public static void ForgotPasswordFinished(string result)
	{
		var dict = new Dictionary<string, string>
		{
			{ "Forgot Password Result", result }
		};
		AnalyticsManager.TrackEvent("Forgot Password Finished", "Registration", string.Empty, dict, true, true);
	}

    /// <summary>
	/// Sends the event when set username menu was opened.
	/// </summary>
	public static void SetUsernameOpened()
	{
		AnalyticsManager.TrackEvent("Set Username Opened", "Registration", string.Empty, null, false, true);
		AnalyticsManager.TrackScreen("Set Username", null);
	}

	/// <summary>
	/// Sends the event when set email menu is opened.
	/// </summary>
	public static void SetEmailOpened()
	{
		// Called from AuthAddEmailMenuPage.Awake each time that page is created.
		AnalyticsManager.TrackEvent("Set Email Opened", "Registration", string.Empty, null, true, true);
		AnalyticsManager.TrackScreen("Set Email", null);
	}

	/// <summary>
	/// Sends the event when attribution (how did you find about us) menu is opened.
	/// </summary>
	public static void AttributionOpened()
	{
		AnalyticsManager.TrackEvent("Attribution Opened", "Registration", string.Empty, null, false, true);
		AnalyticsManager.TrackScreen("Attribution", null);
	}

	/// <summary>
	/// Sends the event when attribution is selected from the attribution menu.
	/// </summary>
	/// <param name="attributionSource"></param>
	public static void AttributionSelected(string attributionSource)
	{
		var dict = new Dictionary<string, string>
		{
			{ "Attribution Source", attributionSource }
		};
		AnalyticsManager.TrackEvent("Attribution Selected", "Registration", string.Empty, dict, true, true);
	}
}
