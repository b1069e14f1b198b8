/*
 * Downloads "what's new" messages the first time Show is called in a run, sorts them newest first,
 * loads each item's image, then opens the menu. A timestamp saved in PlayerPrefs records the
 * newest item shown, so first-session calls only open the menu for newer news.
 */
using BestHTTP;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NewsMenu : AnimatedMenuPage<NewsMenu>
{
	private const string PlayerPrefsKey = "NewsShown";

	public static DateTime LastDisplayed
	{
		get
		{
			string str = PlayerPrefs.GetString(PlayerPrefsKey);
			DateTime result;
			// An empty or unparsable stored string gives MinValue, so any dated news item counts
			// as newer.
			if (!DateTime.TryParse(str, out result))
			{
				result = DateTime.MinValue;
			}
			return result;
		}
		private set
		{
			PlayerPrefs.SetString(PlayerPrefsKey, value.ToString());
			PlayerPrefs.Save();
		}
	}

	private static readonly News DefaultItem = new News
	{
		Title = "All the latest\nfeatures are available",
		Description = "We're working hard to improve Privaren with each release. Stay tuned for the next big update!"
	};

	private static List<News> news = new List<News>();
	private static bool loaded = false;

	// Inspector
	public NewsSnappingScrollView NewsScrollView;

	public static void Show(bool isFirstSession)
	{
		if (isFirstSession && AnalyticsManager.FirstSession)
		{
			// We don't want to show news during first launch
			return;
		}
		// otherwise proceed
		if (!loaded)
		{
			// Set before the request starts, so repeated calls never start a second download, even
			// if this one fails.
			loaded = true;
			DownloadNews(success => 
			{
				if (!success)
				{
					return;
				}
				news = news.OrderByDescending(n => n.TimeStamp).ToList();
				LoadImages(() => ShowInstance(isFirstSession));
			});
		}
		else if (!isFirstSession)
		{
			// Later non-first-session calls reopen the menu with the cached list; first-session
			// calls after loading do nothing.
			ShowInstance(isFirstSession);
		}
	}

	private static void ShowInstance(bool isFirstSession)
	{
		if (isFirstSession && !ShouldShow())
		{
			return;
		}
		CreateInstance();
		Instance.PopulateAndShow();
	}

	private static bool ShouldShow()
	{
		// Index 0 is the newest item after the descending sort in Show.
		return news.Count > 0 && news[0].TimeStamp > LastDisplayed;
	}

	private static void DownloadNews(Action<bool> done)
	{
		var apiCall = new ApiRequest("/app/whatsnew", HTTPMethods.Post, null, true);
		apiCall.Execute<NewsData>(result =>
		{
			if (!result.IsSuccess)
			{
				done(false);
				return;
			}
			news = result.Data.Messages;
			done(true);
		});
	}

	private static void LoadImages(Action done)
	{
		if (news.Count == 0)
		{
			done();
			return;
		}
		// Each texture callback counts down; done runs once the last callback arrives, in whatever
		// order they finish.
		int loadingCount = news.Count;
		foreach (var item in news)
		{
			AvatarLoadHelper.LoadTexture(item.ImageUrl, false, t =>
			{
				item.Image = t;
				loadingCount--;
				if (loadingCount == 0)
				{
					done();
				}
			});
		}
	}

	private void PopulateAndShow()
	{
		bool isDefault = news.Count == 0;
		if (isDefault)
		{
			// The default item keeps the scroll view from being empty when no news arrived.
			news.Add(DefaultItem);
		}
		NewsScrollView.AddRange(news);
		// Saving the newest timestamp makes ShouldShow false for these same items next time.
		LastDisplayed = news[0].TimeStamp;
		Open();
	}

	public void OnCloseButtonClicked()
	{
		Close();
	}

	public class NewsData
	{
		public int Status { get; set; }
		public List<News> Messages { get; set; }
	}
}
