/*
 * Concrete song details page that builds the menu buttons after the base has shown it. Chords and
 * Fretmap appear only when the current instrument supports them, and an expandable Leaderboards
 * group holds My Level, Global and Friends entries that each open a leaderboard tab through
 * ShowTab.
 */
using System.Collections.Generic;

public class SongDetailsMenuPage : SongDetailsMenuBase<SongDetailsMenuPage>
{
	protected override void ShowInstance( Song songData )
	{
		base.ShowInstance( songData );

		//GUI
		List<MenuButtonAction> buttons = new List<MenuButtonAction>();
		if( ProfileManager.CurrentInstrument.UsesChordMaps() )
		{
			buttons.Add( new OnClickMenuButtonAction( "Chords", () => { this.ShowTab( this.ShowChords ); } ) );
		}
		if( ProfileManager.CurrentInstrument.MayUseTablature() )
		{
			buttons.Add( new OnClickMenuButtonAction( "Fretmap", () => { this.ShowTab( this.ShowFretmap ); } ) );
		}

		List<OnClickMenuButtonAction> leaderboardButtons = new List<OnClickMenuButtonAction>();
		leaderboardButtons.Add( new OnClickMenuButtonAction( "My Level", () => { this.ShowTab( () => { this.ShowLeaderboards( LeaderboardType.MyLevel ); } ); } ) );
		// Only Global gets a third argument, which is true only when the song has a weekly
		// challenge.
		leaderboardButtons.Add( new OnClickMenuButtonAction( "Global", () => { this.ShowTab( () => { this.ShowLeaderboards( LeaderboardType.Global ); } ); }, songData.WeeklyChallenge != null ) );
		leaderboardButtons.Add( new OnClickMenuButtonAction( "Friends", () => { this.ShowTab( () => { this.ShowLeaderboards( LeaderboardType.Friends ); } ); } ) );

		buttons.Add( new OnClickMenuExpandableButtonAction( "Leaderboards", true, leaderboardButtons.ToArray() ) );

		ButtonManager.ReplaceButtons( buttons.ToArray() );
	}
}
