/*
 * Voice version of the home screen. Awake builds white-tinted views for three static links, pads
 * the row with empty spacers up to four slots, and sizes the strip. The main button only logs
 * analytics and shares the one-second lock with the links. OnStartLessonPressed opens the current
 * mission deep link.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Privaren;

public class HomeVoiceMenuPage : TopMenuPage<HomeVoiceMenuPage>
{
	private const int LinksPerPage = 4;

	public Text Headline;

	public Text MainActionText;

	public ResponsiveCover CoverImage;

	public Button MainActionButton;

	public HomeSmartLinkView SmartLinkPrefab;

	public RectTransform EmptyButtonSpacePrefab;

	public RectTransform LinksWrapper;

	public Sprite[] SmartLinkIcons;

	private static List<HomeSmartLinkData> smartLinks = new List<HomeSmartLinkData>
	{
		new HomeSmartLinkData("Discover songs\nin your range", "songs/voiceDiscover", IconName.Play, false),
		new HomeSmartLinkData("Sing your\nfavorites", "collection/favorites", IconName.Favorite, true),
		new HomeSmartLinkData("Go to your\nsong history", "collection/history", IconName.History, false)
	};

	public static ReactiveProperty<bool> SharedCommandCanExecute { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		SharedCommandCanExecute = new ReactiveProperty<bool>(initialValue: true);
		foreach (HomeSmartLinkData smartLink in smartLinks)
		{
			InstantiateExtensions.InstantiateAndPrepare(LinksWrapper, SmartLinkPrefab).Initialize(smartLink, SmartLinkIcons[(int)smartLink.Icon], SharedCommandCanExecute, Color.white);
		}
		// With three links this adds one spacer, so the row shows four slots; four or more links
		// add none.
		int spacerCount = LinksPerPage - smartLinks.Count;
		if (spacerCount > 0)
		{
			for (int i = 0; i < spacerCount; i++)
			{
				InstantiateExtensions.InstantiateAndPrepare(LinksWrapper, EmptyButtonSpacePrefab);
			}
		}
		// With four links or fewer anchorMax.x is 1. Above four it widens minus a fixed 0.4; five
		// links give 5/4 - 0.4 = 0.85.
		int totalNumberOfLinks = Mathf.Max(LinksPerPage, smartLinks.Count);
		float fixedPadding = (totalNumberOfLinks > LinksPerPage) ? (-0.4f) : 0f;
		LinksWrapper.anchorMax = new Vector2((float)totalNumberOfLinks / LinksPerPage + fixedPadding, LinksWrapper.anchorMax.y);
		MainActionButton.BindToOnClick(SharedCommandCanExecute, delegate
		{
			AnalyticsForwarder.SendButtonPressEvent(MainActionText.text, new Dictionary<string, object>
			{
				{ "Source", "Home Screen" }
			});
			return Observable.Timer(TimeSpan.FromSeconds(1.0)).AsUnitObservable();
		}).AddTo(this);
	}

	private string GetHeadline()
	{
		// Dummy profiles are greeted without a display name.
		return "Hi" + (SingletonBehaviour<ProfileManager>.Instance.IsDummyProfile ? string.Empty : (" " + SingletonBehaviour<ProfileManager>.Instance.Current.DisplayName)) + "!\nlet's keep practicing and improving.";
	}

	private void Start()
	{
		CoverImage.Populate(ApiAddresses.CloudFrontBaseUrl + "/home/HomescreenBackgroundVoice.jpg");
		Headline.text = GetHeadline();
	}

	public void OnStartLessonPressed()
	{
		DeepLinkManager.Open("mission/current");
	}
}
