/*
 * Enforces a minimum app version. FetchRequiredVersion requests a JSON file and, on success,
 * stores the required version for the running platform. VerifyRequiredVersion is a coroutine that
 * waits until that value exists and compares it with the build version; if the build is too old,
 * it shows an update popup and never finishes. Failed requests and empty fields retry after one
 * second, so the wait can go on indefinitely.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using BestHTTP;


public static class PrivarenAppVersion
{
	private const string RequestPath = "/RequiredPrivarenVersions.json";
	
	static Version appRequiredVersion;

	public static IEnumerator VerifyRequiredVersion()
	{
		// This yields once per frame until the response handler sets appRequiredVersion.
		while ( appRequiredVersion == null )
		    yield return null;

		if ( !isValidVersion() ) {
			Debug.Log ("Incorrect version");
			showForceUpgradePopup();
			// This loop never exits, so a caller that yields on this coroutine never resumes past
			// the check.
			while ( true )
				yield return new WaitForSeconds (1.0f);
		}
	}
	
	public static void FetchRequiredVersion()
	{
		var request = new ApiRequest(RequestPath, HTTPMethods.Get, 
		                          ApiAddresses.CloudFrontBaseUrl, true);
	    request.Execute<RequiredVersions>(onRequiredVersionResponse);
	}
	
	static void onRequiredVersionResponse(ApiResponse<RequiredVersions> rsp)
	{
		// Retry in 1 second
		if (rsp.IsSuccess == false)
	    {
	        CoroutineExtensions.SafelyStartDelayedCoroutine(SingletonBehaviour<CoroutineRunner>.Instance, 1.0f, FetchRequiredVersion);
	        return;
	    }
	    
	    string requiredVersion;
	    // Standalone builds always require 1.0.0.
	    if (PlatformDefines.IOS)
	        requiredVersion = rsp.Data.iOS;
	    else if (PlatformDefines.Android)
	        requiredVersion = rsp.Data.GooglePlay;
	    else
	        requiredVersion = "1.0.0"; // For standalone build
	    
	    // A response that is successful but has no value for this platform is retried in the same
	    // way as a failed request.
	    if (string.IsNullOrEmpty(requiredVersion)) {
	        CoroutineExtensions.SafelyStartDelayedCoroutine(SingletonBehaviour<CoroutineRunner>.Instance, 1.0f, FetchRequiredVersion);
	        return;
	    }

	    appRequiredVersion = new Version(requiredVersion);
	}
	
	static bool isValidVersion()
	{
		var currRunningVersion = BuildInfo.GetBuildVersion();
		if (currRunningVersion == null) {
			Debug.LogError("Current app version info is null! Required version " + appRequiredVersion);
			// When no build version is available, the check passes, and an error is logged.
			return true;
		}
		return currRunningVersion >= appRequiredVersion;
	}
	
	static void showForceUpgradePopup()
	{
		GenericChoicePopup.Show(
			"Privaren needs to be updated",
			string.Format("Your current Privaren version {0} does not support the latest features, please update to version {1}",
                BuildInfo.GetBuildVersion(), appRequiredVersion),
			new[] { "Update" },
			onClickHandler );
	}
	
	static void showAppStore()
	{
		string url;
		if (PlatformDefines.IOS)
       		url = string.Format("itms-apps://itunes.apple.com/app/id{0}", PrivarenInitializer.Instance.AppleId);
		else if (PlatformDefines.Android)
			url = string.Format("market://details?id={0}", PrivarenInitializer.Instance.ProductId);
        else	// For standalone build
            url = string.Empty;
		
		Application.OpenURL(url);
		
		// On iOS the app keeps running and the popup comes back after the store opens; on every
		// other platform the app quits.
		if (PlatformDefines.IOS)
			
			// If we're not going away, we need to re-show the popup
			showForceUpgradePopup();
		else
			Application.Quit();
	}
	
	/// <summary>
	/// The button index is ignored, since the popup offers only the Update button.
	/// </summary>
	static void onClickHandler(int? _)
	{
		showAppStore();
	}

	[Serializable]
	public class RequiredVersions
	{
		/// <summary>
		/// These attributes map the JSON keys onto the two platform properties.
		/// </summary>
		[JsonProperty("RequiredPrivarenAppVersion_iOS")]
		public string iOS { get; set; }

		[JsonProperty("RequiredPrivarenAppVersion_GooglePlay")]
		public string GooglePlay { get; set; }
	}
}
