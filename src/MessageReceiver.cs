using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Collections;
using UnityEngine;

public class MessageReceiver : SingletonBehaviour<MessageReceiver>
{
	public delegate void VideoClosedHandler();

	public event VideoClosedHandler OnVideoClosed;

	public delegate void PurchaseHandler();

	public event PurchaseHandler OnPurchaseSuccess;

	public event PurchaseHandler OnPurchaseFailed;

	public event PurchaseHandler OnPurchaseCancelled;

	void Awake()
	{
		base.RegisterSingleton();

		// Stays null when the Java lookup throws, as it does off Android, so no link is handled.
		string url = null;
		try
		{
			var UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			var currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			url = currentActivity.Call<AndroidJavaObject>("getIntent").Call<string>("getDataString");
		}
		catch (System.Exception)
		{
			Debug.Log("OnOpenWithUrl java_cast Exception - harmless");
		}

		if (!string.IsNullOrEmpty(url))
		{
			OnOpenWithUrl(url);
		}
	}

	void OnDestroy()
	{
		base.UnregisterSingleton();
	}

	// Called when any pending video / ad is closed
	public void VideoClosed()
	{
		// Raising an event that has no subscribers would throw, so each raiser checks for null
		// first.
		if (OnVideoClosed != null)
		{
			OnVideoClosed();
		}
	}

	public void PurchaseSuccess()
	{
		Debug.Log("MessageReceiver - PurchaseSuccess()");

		if (OnPurchaseSuccess != null)
		{
			OnPurchaseSuccess();
		}
	}

	public void PurchaseFailed()
	{
		Debug.Log("MessageReceiver - PurchaseFailed()");

		if (OnPurchaseFailed != null)
		{
			OnPurchaseFailed();
		}
	}

	public void PurchaseCancelled()
	{
		Debug.Log("MessageReceiver - PurchaseCancelled()");

		if (OnPurchaseCancelled != null)
		{
			OnPurchaseCancelled();
		}
	}

	public void SetupAPIUrl(string url)
	{
		ParentInformation.ApiAddress = url;
		Debug.Log("Setting up new api url: " + ParentInformation.ApiAddress);
	}

	public void OnOpenWithUrl(string url)
	{
		Debug.Log("OnOpenWithUrl url: " + url);
		// Trim only affects the prefix test; the untrimmed url is passed on.
		if (!string.IsNullOrEmpty(url) && url.Trim().StartsWith("privaren://"))
		{
			Nanigans.AppLaunch(url);
			StartCoroutine(SwitchToMenu(url));
		}
	}

	/// <summary>
	/// Keeps the text after the first '?', splits it on '&amp;' and then '='. A part without
	/// exactly one '=' gets an empty value, so "a=b=c" stores key "a" with "".
	/// </summary>
	private static NameValueCollection ParseQueryString(string s)
	{
		NameValueCollection nvc = new NameValueCollection();
		if (s.Contains("?"))
		{
			s = s.Substring(s.IndexOf('?') + 1);
		}
		foreach (string vp in Regex.Split(s, "&"))
		{
			string[] singlePair = Regex.Split(vp, "=");

			if (singlePair.Length == 2)
			{
				nvc.Add(singlePair[0], singlePair[1]);
			}
			else
			{
				// only one key with no value specified in query string
				nvc.Add(singlePair[0], string.Empty);
			}
		}
		return nvc;
	}

	public IEnumerator SwitchToMenu(string url)
	{
		// Polls once per frame. The null checks come first because the managers may not exist yet.
		while (SingletonBehaviour<ProfileManager>.Instance == null || !SingletonBehaviour<ProfileManager>.Instance.LoggedIn()
			|| SingletonBehaviour<SyllabusManager>.Instance == null || !SingletonBehaviour<SyllabusManager>.Instance.Loaded)
			yield return null;

		// "LastMission" must be tested before "Mission", which it contains.
		if (url.Contains("LastMission"))
		{
			SyllabusModel syllabusModel = SyllabusState.CurrentSyllabus;

			// Falls back to the syllabus's current mission when no mission was clicked.
			string missionIdToOpen = string.IsNullOrEmpty(ParentInformation.LastMissionClicked)
				? syllabusModel.GetCurrentMission().Id
				: ParentInformation.LastMissionClicked;
			MissionModel missionToOpen = syllabusModel.GetMissionById(missionIdToOpen);
			if (missionToOpen != null)
			{
				// Navigate to current mission
				MissionMenuPage.Show(missionToOpen);
			}
		}
		else if (url.Contains("Song="))
		{
			NameValueCollection queryDict = ParseQueryString(url);
			if (queryDict.HasKeys())
			{
				SongModel songToOpen = SingletonBehaviour<SongDataManager>.Instance.GetSong(queryDict.Get(0));
				if (songToOpen != null && SongDataManager.IsUserAllowedToPlaySong(songToOpen))
				{
					SongDetailsMenuBase<SongOverviewMenuPage>.Show(songToOpen, "Deep Link");
				}
			}
		}
		else if (url.Contains("Mission"))
		{
			TopMenuPage<SyllabusMenuPage>.Show();
		}
		else if (url.Contains("Songs"))
		{
			TopMenuPage<SongMenuPage>.Show();
		}
		else if (url.Contains("Challenges"))
		{
			CurrentChallengeMenuPage.Show();
		}

		Debug.Log("SwitchToMenu Stopped: " + url);
	}
}
