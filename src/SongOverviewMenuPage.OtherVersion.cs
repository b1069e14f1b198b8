/*
 * Menu page that builds the tab bar for a song and creates the overview tab on first use.
 * ShowInstance colours the title for a weekly challenge and adds Overview. It adds Chords and
 * Fretmap only when the current instrument supports them, and a Leaderboards dropdown whose My
 * Level entry depends on a feature flag. ShowOverview creates the SongOverview prefab once and
 * re-initializes it in NoDetails mode each time the tab opens.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SongOverviewMenuPage : SongDetailsMenuBase<SongOverviewMenuPage>
{
	public SongOverview OverviewPrefab;

	private SongOverview overviewInstance;

	protected override void ShowInstance(SongRecord data)
	{
		base.ShowInstance(data);

		if (SongData.WeeklyChallenge != null)
		{
			Title.color = SongData.WeeklyChallenge.AccentColor;
		}

		List<IButton> buttons = new List<IButton>();

		buttons.Add(new TextButton("Overview", () => { ShowTab(ShowOverview); }));
		if (ProfileManager.CurrentInstrument.UsesChordMaps())
		{
			buttons.Add(new TextButton("Chords", () => { ShowTab(ShowChords); }));
		}
		if (ProfileManager.CurrentInstrument.MayUseTablature())
		{
			buttons.Add(new TextButton("Fretmap", () => { ShowTab(ShowFretmap); }));
		}

		List<TextButton> leaderboardOptions = new List<TextButton>();

		if (Features.UserLevelLeaderboard.IsEnabled)
		{
			leaderboardOptions.Add(new TextButton("My Level", () =>
			{
				ShowTab(() => ShowLeaderboards(LeaderboardMode.MyLevel));
			}));
		}

		leaderboardOptions.Add(new TextButton("Global", () =>
		{
			ShowTab(() => ShowLeaderboards(LeaderboardMode.Global));
		}));

		leaderboardOptions.Add(new TextButton("Friends", () =>
		{
			ShowTab(() => ShowLeaderboards(LeaderboardMode.Friends));
		}));

		buttons.Add(new DropdownTextButton("Leaderboards", leaderboardOptions.ToArray()));

		ButtonManager.ReplaceButtons(buttons.ToArray());
	}

	protected void ShowOverview()
	{
		if (overviewInstance == null)
		{
			// Later openings reuse this instance; SongOverview.Initialize skips redrawing when the
			// song and part are unchanged.
			overviewInstance = PrefabHelper.InstantiateAndPrepare(TabContent.gameObject, OverviewPrefab);
			PrepareTab(overviewInstance);
		}
		overviewInstance.Initialize(SongData, SongOverview.SongOverviewMode.NoDetails);
		CurrentTab = overviewInstance.gameObject;
	}
}
