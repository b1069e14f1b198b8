/*
 * Holds one ad's text, its asset URLs and the assets once they are downloaded.
 * CreateAllAdContentsFromJsonString deserializes JSON and passes the top-level dictionary, keyed
 * by ad id, to CreateAllAdContentsFromDictionary. DownloadAsyncCorotuine then fills in the audio
 * clip and textures, and OnIconTextureDownloaded wraps that coroutine as an observable.
 * HaveAllAssetsBeenDownloaded reports whether the assets are present, and UnloadAssets releases
 * them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using UnityEngine;

using MiniJSON;

public class AdContent
{
	/// <summary>
	/// Logger for download warnings in DownloadAsyncCorotuine; JSON parse warnings go through
	/// UnityEngine.Debug instead.
	/// </summary>
	private static readonly YLog Log = new YLog("AdContent");

	// ------------------------------------------------------------------------
	// PUBLIC PROPERTIES
	// ------------------------------------------------------------------------
	public string AdId { get; private set; }

	public string TitleText { get; private set; }

	public string BodyText { get; private set; }

	public string BackgroundImageURL { get; private set; }

	public string IconImageURL { get; private set; }

	public string AudioURL { get; private set; }

	public NativeAudioClip AdAudioClip { get; private set; }

	public Texture2D BgImageTexture { get; private set; }

	public Texture2D IconImageTexture { get; private set; }

	/// <summary>
	/// True only while the matching request in DownloadAsyncCorotuine is in flight. It is cleared
	/// on both success and failure, so false with a null asset means that download failed or never
	/// ran.
	/// </summary>
	public bool DownloadingAudio { get; private set; }

	public bool DownloadingBgImage { get; private set; }

	public bool DownloadingIconImage { get; private set; }

	public bool TeacherButton { get; private set; }

	// ------------------------------------------------------------------------
	// PUBLIC METHODS
	// ------------------------------------------------------------------------
	public AdContent(string adId, string titleText, string bodyText,
		string audioURL, string bgImageUrl, string iconImageUrl, bool teacherButton)
	{
		AdId = adId;
		TitleText = titleText;
		BodyText = bodyText;
		AudioURL = audioURL;
		BackgroundImageURL = bgImageUrl;
		IconImageURL = iconImageUrl;
		DownloadingAudio = false;
		DownloadingBgImage = false;
		DownloadingIconImage = false;
		AdAudioClip = null;
		BgImageTexture = null;
		IconImageTexture = null;
		TeacherButton = teacherButton;
	}

	public override string ToString()
	{
		return string.Format (
			"AdContent id {0}, title: {1}, body: {2}, ogg URL: {3}, bg image url: {4}, icon image url: {5}, teacher button: {6}",
			AdId, TitleText, BodyText, AudioURL, BackgroundImageURL, IconImageURL, TeacherButton
		);
	}

	/// <summary>
	/// True only when all three assets are non-null; a failed download or a call to UnloadAssets
	/// leaves one null and makes this false.
	/// </summary>
	public bool HaveAllAssetsBeenDownloaded()
	{
		// Consider assets undownloaded
		if (AdAudioClip == null) {
			return false;
		}
		if (BgImageTexture == null) {
			return false;
		}
		if (IconImageTexture == null) {
			return false;
		}

		// Consider assets downloaded if all assets have been downloaded
		else {
			return true;
		}
	}

	/// <summary>
	/// Requires the id, the title, the audio URL and both image URLs to be non-empty; only the body
	/// text may be empty.
	/// </summary>
	public bool CheckIfLoadable()
	{
		if (string.IsNullOrEmpty (AdId)) {
			return false;
		}

		if (string.IsNullOrEmpty (TitleText)) {
			return false;
		}

		if (string.IsNullOrEmpty (AudioURL)) {
			return false;
		}

		if (string.IsNullOrEmpty(BackgroundImageURL)) {
			return false;
		}

		if (string.IsNullOrEmpty(IconImageURL)) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Disposes the clip and destroys both textures, which are Unity objects that garbage
	/// collection does not free. Nulling each field makes repeat calls do nothing and makes
	/// HaveAllAssetsBeenDownloaded false again.
	/// </summary>
	public void UnloadAssets()
	{
		if (AdAudioClip != null)
		{
			AdAudioClip.Dispose ();
			AdAudioClip = null;
		}

		if (BgImageTexture != null)
		{
			GameObject.Destroy (BgImageTexture);
			BgImageTexture = null;
		}

		if (IconImageTexture != null)
		{
			GameObject.Destroy (IconImageTexture);
			IconImageTexture = null;
		}
	}

	/// <summary>
	/// Downloads the audio, then the background, then the icon, one after another, so the total
	/// time is the sum of the three. Each failure is logged and leaves that asset null without
	/// stopping the later downloads.
	/// </summary>
	public IEnumerator DownloadAsyncCorotuine()
	{
		// Download ad audio
		{
			DownloadingAudio = true;
			using (WWW www = new WWW(AudioURL))
			{
				// Yielding the WWW suspends the coroutine until the request finishes; the using
				// block disposes the request once its result has been read.
				yield return www;

				if (string.IsNullOrEmpty(www.error))
				{
					AdAudioClip = AudioEngine.Instance.LoadClip(www);
					DownloadingAudio = false;
				}
				else
				{
					Log.Warning ("Could not download ad audio: " + AudioURL + " Error: " + www.error);
					DownloadingAudio = false;
				}
			}
		}

		// Download BG image
		if (BackgroundImageURL != null)
		{
			DownloadingBgImage = true;
			using (WWW www = new WWW(BackgroundImageURL))
			{
				yield return www;

				if (string.IsNullOrEmpty(www.error))
				{
					BgImageTexture = www.texture;
					DownloadingBgImage = false;
				}
				else
				{
					Log.Warning ("Could not download ad bg image: " + BackgroundImageURL + " Error: " + www.error);
					DownloadingBgImage = false;
				}
			}
		}

		// Download icon image
		if (IconImageURL != null)
		{
			DownloadingIconImage = true;
			using (WWW www = new WWW(IconImageURL))
			{
				yield return www;

				if (string.IsNullOrEmpty(www.error))
				{
					IconImageTexture = www.texture;
					DownloadingIconImage = false;
				}
				else
				{
					Log.Warning ("Could not download ad icon image: " + IconImageURL + " Error: " + www.error);
					DownloadingIconImage = false;
				}
			}
		}
	}

	/// <summary>
	/// Runs the downloads of DownloadAsyncCorotuine and then gives this ad, or an error when the icon
	/// (the part the ad screen shows first) could not be downloaded.
	/// </summary>
	public UniRx.IObservable<AdContent> OnIconTextureDownloaded()
	{
		// SelectMany waits for the whole coroutine to complete and then checks only the icon, so a
		// missing audio clip or background still yields this ad.
		return UniRx.Observable.SelectMany(UniRx.Observable.FromCoroutine(DownloadAsyncCorotuine), _ => IconImageTexture != null
			? UniRx.Observable.Return(this)
			: UniRx.Observable.Throw<AdContent>(new System.Exception("Could not download ad icon image: " + IconImageURL)));
	}

	// Returns list of ad contents
	public static List<AdContent> CreateAllAdContentsFromJsonString(string json)
	{
		// Null means the text is not valid JSON. A top-level array parses but fails the dictionary
		// cast below, so both cases return null rather than an empty list.
		object result = Json.Deserialize (json);
		if (result == null)
		{
			UnityEngine.Debug.LogWarning ("Could not parse ad contents json");
			return null;
		}

		Dictionary<string, object> adListDict = result as Dictionary<string, object>;

		if (adListDict == null)
		{
			UnityEngine.Debug.LogWarning ("Could not parse ad dictionary");
			return null;
		}

		var toReturn = CreateAllAdContentsFromDictionary (adListDict);
		return toReturn;
	}

	// Returns list of ad contents
	public static List<AdContent> CreateAllAdContentsFromDictionary(Dictionary<string, object> yaml)
	{
		List<AdContent> adContents = new List<AdContent> ();

		// Each top-level key becomes the AdId and its value holds the fields. For example, {"ad1":
		// {"title": ..., "ogg": ...}} gives one AdContent with id ad1.
		foreach (string adId in yaml.Keys)
		{
			Dictionary<string, object> adDict = yaml [adId] as Dictionary<string, object>;
			string titleText = ConversionHelper.Get<string> (adDict, "title", true);
			string bodyText	= ConversionHelper.Get<string> (adDict, "body", true);
			string oggUrl = ConversionHelper.Get<string> (adDict, "ogg", true);
			string bgImageUrl = ConversionHelper.Get<string> (adDict, "bgImageURL", true);
			string iconImageUrl = ConversionHelper.Get<string> (adDict, "iconImageURL", true);
			bool teacherButton = ConversionHelper.Get<bool>(adDict, "teacherButton", true, false);
			AdContent adContent = new AdContent (adId, titleText, bodyText, oggUrl, bgImageUrl, iconImageUrl, teacherButton);
			adContents.Add (adContent);
		}

		return adContents;
	}
}
