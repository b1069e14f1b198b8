/*
 * Tabbed page showing a song's leaderboards. Show sends a dummy profile to account creation,
 * passing a callback that calls Show again with the same song. Otherwise it opens the page, sets
 * the title and challenge visuals, and builds three tab buttons that each reinitialize one shared
 * leaderboard with a different scope.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class LeaderboardMenuPage : TabbedMenuPage<LeaderboardMenuPage>
{
	[SerializeField]
	private Text title;
	[SerializeField]
	private SongLeaderboard leaderboardPrefab;
	[SerializeField]
	private ChallengeBackground challengeBackground;
	[SerializeField]
	private ChallengeColoring challengeColoring;

	private SongLeaderboard leaderboardInstance;

	public SongData SongData
	{
		get;
		private set;
	}

	public new static void Show(SongData songData)
	{
		if (ProfileManager.Instance.IsDummyProfile)
		{
			Analytics.LogImpression("Leaderboard Menu Page");

			AuthSignUpMenuBase<CreateAccountMenuPage>.Show(() => Show(songData));
		}
		else
		{
			CreateInstance().ShowInstance(songData);
		}
	}

	public new static void Hide()
	{
		// Hide does nothing when no page instance exists.
		if (MenuPage<LeaderboardMenuPage>.Instance == null)
			return;

		MenuPage<LeaderboardMenuPage>.Instance.Close();
	}

	private void ShowInstance(SongData songData)
	{
		Open();
		Populate(songData);
		InitializeButtonManager(songData);
	}

	private void Populate(SongData songData)
	{
		// SongData is set here, before the buttons are built, because the tab callbacks read it
		// later through ShowLeaderboards.
		SongData = songData;
		title.text = SongData.Title.ToUpper();

		challengeBackground.Populate(SongData.WeeklyChallenge);
		challengeColoring.Populate(SongData.WeeklyChallenge);
	}

	private void InitializeButtonManager(SongData songData)
	{
		List<MenuButtonAction> buttonGroups = new List<MenuButtonAction>();
		List<OnClickMenuButtonAction> rightHorizontalButtonGroup = new List<OnClickMenuButtonAction>();

		rightHorizontalButtonGroup.Add(new OnClickMenuButtonAction("My Level", () => ShowTab(() =>
		{
			ShowLeaderboards(LeaderboardType.MyLevel);
		}), false));
		
		// The last argument is true only for Global, and only when the song has a weekly
		// challenge.
		rightHorizontalButtonGroup.Add(new OnClickMenuButtonAction("Global", () => ShowTab(() =>
		{
			ShowLeaderboards(LeaderboardType.Global);
		}), songData.WeeklyChallenge != null));

		rightHorizontalButtonGroup.Add(new OnClickMenuButtonAction("Friends", () => ShowTab(() =>
		{
			ShowLeaderboards(LeaderboardType.Friends);
		}), false));

		buttonGroups.Add(new OnClickMenuExpandableButtonAction("Leaderboards", rightHorizontalButtonGroup.ToArray()));
		ButtonManager.ReplaceButtons(buttonGroups.ToArray());
	}

	private void ShowLeaderboards(LeaderboardType leaderboardScope)
	{
		// The leaderboard is instantiated into the tab content on first use and reused afterwards,
		// so switching tabs only changes its scope.
		if (leaderboardInstance == null)
		{
			leaderboardInstance = TabContent.InstantiateAndPrepare<SongLeaderboard>(leaderboardPrefab);
		}

		leaderboardInstance.Initialize(SongData, leaderboardScope);
		CurrentTab = leaderboardInstance.gameObject;
	}
}
