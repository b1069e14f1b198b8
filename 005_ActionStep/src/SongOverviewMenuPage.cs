using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Tabbed song details page whose overview tab shows a SongOverview without the details button.
/// </summary>
public class SongOverviewMenuPage : SongDetailsMenuBase<SongOverviewMenuPage> 
{
	public SongOverview OverviewPrefab;

	private SongOverview overviewInstance;
	private SongTask songTask;

	public static void Show(SongTask task)
	{
		CreateInstance();
		Instance.ShowInstance(task);
	}

	private void ShowInstance(SongTask task)
	{
		this.songTask = task;
		// Stored before the base call so that ShowOverview can use the task overload.
		ShowInstance(songTask.SongData);
	}

	protected override void ShowInstance(SongData songData)
	{
		base.ShowInstance(songData);
		Title.color = SongData.WeeklyChallenge != null ? SongData.WeeklyChallenge.AccentColor : SharedColors.White;

		List<MenuButtonBase> buttons = new List<MenuButtonBase>();
		buttons.Add(new MenuButton("Overview", () => ShowTab(ShowOverview)));
		if (ProfileManager.CurrentInstrument.UsesChordMaps())
		{
			buttons.Add(new MenuButton("Chords", () => ShowTab(ShowChords)));
		}
		if (ProfileManager.CurrentInstrument.MayUseTablature())
		{
			buttons.Add(new MenuButton("Fretmap", () => ShowTab(ShowFretmap)));
		}

		List<MenuButton> leaderboards = new List<MenuButton>();
		// The Classroom instrument gets no "My Level" board.
		if(ProfileManager.CurrentInstrument != Instrument.Classroom)
			leaderboards.Add(new MenuButton("My Level", () => ShowTab(() => ShowLeaderboards(LeaderboardType.MyLevel))));
		
		// Weekly challenge songs always enable the global board.
		leaderboards.Add(new MenuButton("Global", () => ShowTab(() => ShowLeaderboards(LeaderboardType.Global)), forceEnable: songData.WeeklyChallenge != null));
		leaderboards.Add(new MenuButton("Friends", () => ShowTab(() => ShowLeaderboards(LeaderboardType.Friends))));
		buttons.Add(new MultipleChoiceButton("Leaderboards", true, leaderboards.ToArray()));

		ButtonManager.ReplaceButtons(buttons.ToArray());
	}

	protected void ShowOverview()
	{
		// The instance is kept across tab switches, and Initialize skips work when the song and
		// part are unchanged.
		if (overviewInstance == null)
		{
			overviewInstance = InstantiateAndPrepare<SongOverview>(TabContent.gameObject, OverviewPrefab);
		}
		if (songTask == null)
		{
			overviewInstance.Initialize(SongData, SongOverview.ViewMode.NoDetails);			
		}
		else
		{
			overviewInstance.Initialize(songTask, SongOverview.ViewMode.NoDetails);
		}

		CurrentTab = overviewInstance.gameObject;
	}
}
