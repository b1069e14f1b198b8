/*
 * Holds one ad's text, its asset URLs and a teacher-button flag, and can fetch the ad's audio,
 * background and icon assets over HTTP. DeserializeJSON parses the text and passes the root object
 * to ParseAdContentsFromDictionaryLevel, which builds one instance for each top-level key.
 * DownloadContentAssets leaves the current instance unchanged and yields a new AdContent with the
 * same fields plus the loaded clip and textures. IsCacheIntact checks those assets and
 * DisposeAssets releases them.
 */
using MiniJSON;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using Privaren.Networking;

public class AdContent
{
	public string AdId
	{
		get;
		private set;
	}

	public string TitleText
	{
		get;
		private set;
	}

	public string BodyText
	{
		get;
		private set;
	}

	public string BackgroundImageURL
	{
		get;
		private set;
	}

	public string IconImageURL
	{
		get;
		private set;
	}

	public string AudioURL
	{
		get;
		private set;
	}

	public NativeAudioClip AdAudioClip
	{
		get;
		private set;
	}

	public Texture2D BgImageTexture
	{
		get;
		private set;
	}

	public Texture2D IconImageTexture
	{
		get;
		private set;
	}

	public bool DownloadingAudio
	{
		get;
		private set;
	}

	public bool DownloadingBgImage
	{
		get;
		private set;
	}

	public bool DownloadingIconImage
	{
		get;
		private set;
	}

	public bool TeacherButton
	{
		get;
		private set;
	}

	public AdContent(string id, string titleText, string bodyText, string audioURL, string backgroundImageURL, string iconImageURL, bool teacherButton)
	{
		AdId = id;
		TitleText = titleText;
		BodyText = bodyText;
		AudioURL = audioURL;
		BackgroundImageURL = backgroundImageURL;
		IconImageURL = iconImageURL;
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
		return string.Format("AdContent id {0}, title: {1}, body: {2}, ogg URL: {3}, bg image url: {4}, icon image url: {5}, teacher button: {6}", AdId, TitleText, BodyText, AudioURL, BackgroundImageURL, IconImageURL, TeacherButton);
	}

	/// <summary>
	/// True only when the clip and both textures are loaded, so an instance downloaded without a
	/// background URL reports false.
	/// </summary>
	public bool IsCacheIntact()
	{
		bool result = AdAudioClip != null && BgImageTexture != null && IconImageTexture != null;
		return result;
	}

	/// <summary>
	/// Only the id, title, audio URL and icon URL must be non-empty, so body and background image
	/// URL may be missing.
	/// </summary>
	public bool IsOkToDownload()
	{
		bool result = true;
		if (string.IsNullOrEmpty(AdId))
		{
			return false;
		}
		if (string.IsNullOrEmpty(TitleText))
		{
			return false;
		}
		if (string.IsNullOrEmpty(AudioURL))
		{
			return false;
		}
		if (string.IsNullOrEmpty(IconImageURL))
		{
			return false;
		}
		return result;
	}

	/// <summary>
	/// Each released asset is set to null, so a second call does nothing.
	/// </summary>
	public void DisposeAssets()
	{
		if (AdAudioClip != null)
		{
			AdAudioClip.Dispose();
			AdAudioClip = null;
		}
		if (BgImageTexture != null)
		{
			Object.Destroy(BgImageTexture);
			BgImageTexture = null;
		}
		if (IconImageTexture != null)
		{
			Object.Destroy(IconImageTexture);
			IconImageTexture = null;
		}
	}

	public IObservable<AdContent> DownloadContentAssets()
	{
		System.Uri audioUri = PrivarenSettings.GetUncachedUri(AudioURL);
		System.Uri bgUri = PrivarenSettings.GetUncachedUri(BackgroundImageURL);
		System.Uri iconUri = PrivarenSettings.GetUncachedUri(IconImageURL);
		// When GetUncachedUri returns null, each source instead emits a single null texture, or an
		// empty ByteResponse with -1. That lets CombineLatest still fire for an asset with no URL.
		IObservable<Texture2D> observable = (!(bgUri != null)) ? Observable.Return<Texture2D>((Texture2D)null) : HTTP.DownloadImage(bgUri, (System.Action<BestHTTP.HTTPRequest>)null);
		IObservable<Texture2D> observable2 = (!(iconUri != null)) ? Observable.Return<Texture2D>((Texture2D)null) : HTTP.DownloadImage(iconUri, (System.Action<BestHTTP.HTTPRequest>)null);
		IObservable<ByteResponse> source = (!(audioUri != null)) ? Observable.Return<ByteResponse>(new ByteResponse(null, -1)) : HTTP.RequestBytes(audioUri, BestHTTP.HTTPMethods.Get, (System.Action<BestHTTP.HTTPRequest>)null);
		// CombineLatest emits only once all three sources have emitted. LoadClip gets null bytes
		// when there was no audio URI.
		return source.CombineLatest(observable, observable2, (ByteResponse bytes, Texture2D bgTexture, Texture2D iconTexture) => new AdContent(AdId, TitleText, BodyText, AudioURL, BackgroundImageURL, IconImageURL, TeacherButton)
		{
			AdAudioClip = AudioEngine.Instance.LoadClip(bytes.Data),
			BgImageTexture = bgTexture,
			IconImageTexture = iconTexture
		});
	}

	/// <summary>
	/// Returns null with a warning when the text does not parse or its root is not a JSON object.
	/// </summary>
	public static List<AdContent> DeserializeJSON(string serializedJSON)
	{
		object obj = Json.Deserialize(serializedJSON);
		if (obj == null)
		{
			Debug.LogWarning("Could not parse ad contents json");
			return null;
		}
		Dictionary<string, object> dictionary = obj as Dictionary<string, object>;
		if (dictionary == null)
		{
			Debug.LogWarning("Could not parse ad dictionary");
			return null;
		}
		return ParseAdContentsFromDictionaryLevel(dictionary);
	}

	public static List<AdContent> ParseAdContentsFromDictionaryLevel(Dictionary<string, object> AdIdDict)
	{
		List<AdContent> list = new List<AdContent>();
		foreach (string key in AdIdDict.Keys)
		{
			// Each key is used as the ad id. The value is cast with as, so a value that is not an
			// object reaches ConversionHelper.Get as a null dictionary.
			Dictionary<string, object> dict = AdIdDict[key] as Dictionary<string, object>;
			string title = ConversionHelper.Get<string>(dict, "title", false, null);
			string body = ConversionHelper.Get<string>(dict, "body", false, null);
			string ogg = ConversionHelper.Get<string>(dict, "ogg", false, null);
			// bgImageURL is the only field read with true as the third argument.
			string bgImageURL = ConversionHelper.Get<string>(dict, "bgImageURL", true, null);
			string iconImageURL = ConversionHelper.Get<string>(dict, "iconImageURL", false, null);
			bool teacherButton = ConversionHelper.Get<bool>(dict, "teacherButton", false, false);
			AdContent item = new AdContent(key, title, body, ogg, bgImageURL, iconImageURL, teacherButton);
			list.Add(item);
		}
		return list;
	}
}
