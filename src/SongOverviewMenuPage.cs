/*
 * Menu page that shows a song's details in tabs: Overview, then Chords and Fretmap depending on
 * the instrument, and an expandable Leaderboards group. Show with a task stores the task and loads
 * the song data behind a loading screen, and that load calls the SongData overload of ShowInstance
 * to build the tab buttons. The overview tab creates its SongOverview on first use and reuses it,
 * initializing it with the task when there is one and with the plain song otherwise.
 */
using System.Collections.Generic;
using System.Linq;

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
		// Stored before the base call so that ShowOverview can use the task overload. The song's
		// data loads first, behind the loading screen.
		GenericLoadingScreen.ShowFor(SongDataCache.Load(songTask.SongData), ShowInstance,
			error => UnityEngine.Debug.LogError("Could not load song " + songTask.SongId + ": " + error.Message), "Loading song...");
	}

	protected override void ShowInstance(SongData songData)
	{
		base.ShowInstance(songData);
		// Weekly challenge songs tint the title with the challenge accent colour; other songs use
		// white.
		Title.color = SongData.WeeklyChallenge != null ? SongData.WeeklyChallenge.AccentColor : Colors.White;

		List<MenuButtonAction> buttons = new List<MenuButtonAction>();
		buttons.Add(new OnClickMenuButtonAction("Overview", () => ShowTab(ShowOverview)));
		if (ProfileManager.CurrentInstrument.UsesChordMaps())
		{
			buttons.Add(new OnClickMenuButtonAction("Chords", () => ShowTab(ShowChords)));
		}
		if (ProfileManager.CurrentInstrument.MayUseTablature())
		{
			buttons.Add(new OnClickMenuButtonAction("Fretmap", () => ShowTab(ShowFretmap)));
		}

		List<OnClickMenuButtonAction> leaderboards = new List<OnClickMenuButtonAction>();
		// My Level is left out for the classroom instrument, while Global and Friends are always
		// added.
		if(ProfileManager.CurrentInstrument != Instrument.Classroom)
			leaderboards.Add(new OnClickMenuButtonAction("My Level", () => ShowTab(() => ShowLeaderboards(LeaderboardType.MyLevel))));
		
		leaderboards.Add(new OnClickMenuButtonAction("Global", () => ShowTab(() => ShowLeaderboards(LeaderboardType.Global))));
		leaderboards.Add(new OnClickMenuButtonAction("Friends", () => ShowTab(() => ShowLeaderboards(LeaderboardType.Friends))));
		buttons.Add(new OnClickMenuExpandableButtonAction("Leaderboards", leaderboards.ToArray()));

		ButtonManager.ReplaceButtons(buttons.ToArray());
	}

	protected void ShowOverview()
	{
		if (overviewInstance == null)
		{
			overviewInstance = TabContent.gameObject.InstantiateAndPrepare(OverviewPrefab);
		}
		if (songTask == null)
		{
			overviewInstance.Initialize(SongData, SongOverview.SongOverviewMode.NoDetails);			
		}
		else
		{
			overviewInstance.Initialize(songTask);
		}

		CurrentTab = overviewInstance.gameObject;
	}
}
