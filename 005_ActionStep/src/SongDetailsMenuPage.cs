using System.Collections.Generic;

public class SongDetailsMenuPage : SongDetailsMenuBase<SongDetailsMenuPage>
{
	/// <summary>
	/// The button bar is rebuilt on every show because the tab set depends on the current
	/// instrument.
	/// </summary>
	protected override void ShowInstance( Song songData )
	{
		base.ShowInstance( songData );

		//GUI
		List<COECeDA> buttons = new List<COECeDA>();
		// Chords and Fretmap are offered only when the current instrument supports them.
		// Leaderboards are always added.
		if( ProfileManager.CurrentInstrument.UsesChordMaps() )
		{
			buttons.Add( new SCIdROe( "Chords", () => { this.ShowTab( this.ShowChords ); } ) );
		}
		if( ProfileManager.CurrentInstrument.MayUseTablature() )
		{
			buttons.Add( new SCIdROe( "Fretmap", () => { this.ShowTab( this.ShowFretmap ); } ) );
		}

		List<SCIdROe> leaderboardButtons = new List<SCIdROe>();
		leaderboardButtons.Add( new SCIdROe( "My Level", () => { this.ShowTab( () => { this.ShowLeaderboards( LeaderboardType.MyLevel ); } ); } ) );
		// The extra flag is true only for songs that have a weekly challenge.
		leaderboardButtons.Add( new SCIdROe( "Global", () => { this.ShowTab( () => { this.ShowLeaderboards( LeaderboardType.Global ); } ); }, songData.WeeklyChallenge != null ) );
		leaderboardButtons.Add( new SCIdROe( "Friends", () => { this.ShowTab( () => { this.ShowLeaderboards( LeaderboardType.Friends ); } ); } ) );

		buttons.Add( new DPEPKRA( "Leaderboards", true, leaderboardButtons.ToArray() ) );

		ButtonManager.ReplaceButtons( buttons.ToArray() );
	}
}
