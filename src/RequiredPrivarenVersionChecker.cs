/*
 * Blocks startup on an outdated app build. A coroutine requests a JSON file of minimum versions
 * from the CloudFront base URL, retrying each second until a usable value arrives, then compares
 * it with the running version. If the build is too old, it shows an update popup and never
 * completes, so a caller waiting on it stays held; choosing Update opens the store page and quits.
 */
using DSP.Serialization;
using Newtonsoft.Json;
using System.Collections;
using UnityEngine;

public static class RequiredPrivarenVersionChecker
{
	private const string REQUIRED_VERSIONS_FILE = "/RequiredPrivarenVersions.json";

	/// <summary>
	/// Stays null until a successful response carries a non-empty version for this platform, and
	/// the coroutine polls it every frame until then.
	/// </summary>
	private static PrivarenVersion s_requiredVersion;

	public class YVersionInfo
	{
		[JsonProperty("RequiredPrivarenAppVersion_iOS")]
		public string iOS { get; set; }

		[JsonProperty("RequiredPrivarenAppVersion_GooglePlay")]
		public string GooglePlay { get; set; }
	}

	public static IEnumerator GetMinimumRequiredAppVersion()
	{
		LoadVersionInfoFromCloud();

		while (s_requiredVersion == null)
		{
			yield return null;
		}

		//Denote that the check is over and the version is ok
		if(IsCurrentVersionSupported())
		{
			yield break;
		}

		GenericChoicePopup.Show("Privaren needs to be updated",  "Your current Privaren version " + VersionUtils.CurrentVersion() + " does not support the latest features, please update to version "+ s_requiredVersion, new string[] {"Update"}, choice => showUpdateUrl(), false);
		GameTracking.TrackMusicBrowserIssue("Incorrect version");

		//Keep waiting so that the outdated version does not continue
		while (true)
		{
			yield return new WaitForSeconds(1.0f);
		}
	}

    private static void LoadVersionInfoFromCloud()
    {
        S3Query versionInfoQuery = new S3Query(REQUIRED_VERSIONS_FILE,
           BestHTTP.HTTPMethods.Get, PrivarenInfo.CloudFrontBaseUrl, true);
        versionInfoQuery.Execute<YVersionInfo>(onSuccessVersionInfoRequest);
    }

    private static void onSuccessVersionInfoRequest(Result<YVersionInfo> response)
    {
        if (!response.IsSuccess)
        {
            //Short retry if we had any connection issues.
            ExecutionHelper.ExecuteAfterDelaySeconds(CoroutineRunner.Instance, 1, LoadVersionInfoFromCloud);
            return;
        }

        string requiredVersion;

        if (PlatformDefines.IOS)
        {
            requiredVersion = response.Data.iOS;
        }
        else if (PlatformDefines.Android)
        {
            requiredVersion = response.Data.GooglePlay;
        }
        else
        {
            //Some generic version
            requiredVersion = "1.0.0";
        }
        // An empty version for this platform is handled like a failed request and retried after a
        // second.
        if (string.IsNullOrEmpty(requiredVersion))
        {
            ExecutionHelper.ExecuteAfterDelaySeconds(CoroutineRunner.Instance, 1, LoadVersionInfoFromCloud);
            return;
        }
        s_requiredVersion = new PrivarenVersion(requiredVersion, '.');
    }

    static bool IsCurrentVersionSupported()
	{
		//Current may be null, in that case we let it pass
		PrivarenVersion currentVersion = VersionUtils.CurrentVersion();
		if(currentVersion == null)
		{
            return true;
        }
		// s_requiredVersion is always set here, because the coroutine only calls this after its
		// wait loop ends.
		return currentVersion.IsAtLeast(s_requiredVersion);
	}

	private static void showUpdateUrl()
	{
		string urlAddress;
		if (PlatformDefines.IOS)
		{
			urlAddress = "itms-apps://itunes.apple.com/app/id" + PrivarenInitializer.Instance.AppleId;
		}
		else if (PlatformDefines.Android)
		{
			urlAddress = "market://details?id=" + PrivarenInitializer.Instance.ProductId;
		}
		else
		{
			// Other platforms open an empty URL string before quitting.
			urlAddress = string.Empty;
		}
		Application.OpenURL(urlAddress);

		//Shutdown the game so that we dont prompt multiple times.
		CoroutineRunner.Instance.StopAllCoroutines();
		Application.Quit();
	}
}
