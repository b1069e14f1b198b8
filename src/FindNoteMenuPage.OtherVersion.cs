/*
 * Opens the note-finding level as a singleton menu page. It loads the level settings from the
 * task, or from the JSON in DataExample when testing locally. Pressing back and finishing the
 * level both wait 0.3 seconds, report the score unless testing locally, and then close the page.
 */
using UnityEngine;
using Newtonsoft.Json;

public class FindNoteMenuPage : AnimatedMenuPage<FindNoteMenuPage>
{
	// ------------------
	// Components
	
	public UnityEngine.UI.Text Header;
	public FindNoteLevel Level;
	public bool TestLocally;
	
	// ------------------
	// Data
	
	public string DataExample;
	
	// ------------------
	
	public static void Show( ProficiencyTask task = null, bool testLocal = false )
	{
		MenuPage<FindNoteMenuPage>.CreateInstance();
		
		MenuPage<FindNoteMenuPage>.Instance.ShowInstance( task, testLocal );
	}
	
	// ---------------
	// Logic
	private AmpTuneTask gameData;
	private ProficiencyTask task;
	
	private void ShowInstance( ProficiencyTask task, bool testLocal = false )
	{
		// The OR keeps TestLocally on when it was set in the inspector, even if the caller passes
		// false.
		this.TestLocally |= testLocal;
		this.task = task;
		this.Open();
		
		if (this.TestLocally)
		{
			this.gameData = JsonConvert.DeserializeObject<AmpTuneTask>(this.DataExample);
		}
		else
		{
			this.gameData = this.task.GameData as AmpTuneTask;
			this.gameData.Title = task.Title;
		}
		
		this.ShowLevel(gameData);
	}
	
	// Hides the menu.
	public static void Hide()
	{
		if ( MenuPage<FindNoteMenuPage>.Instance == null )
		{
			return;
		}
		
		MenuPage<FindNoteMenuPage>.Instance.Close();
	}
	
	public override void OnBackPressed()
	{
		SGUtils.AddCallback( this, 0.3f, this.SaveAndExit );
	}
	
	void SaveAndExit()
	{
		if ( !TestLocally )
		{
			// The score is the fraction of notes found, so 8 of 10 gives 0.8; it is reported
			// together with StarCount.
			task.ReportScore( (float)Level.NotesFound / (float)Level.TotalNotesNeeded, Level.StarCount, true, true );
			MinigameEndMenuPage.Show( task ); 
		}
		
		Hide();
	}
	
	void LevelFinished()
	{
		this.OnBackPressed();
	}
	
	void ShowLevel(AmpTuneTask data)
	{
		this.Level.Initialize( data, this.LevelFinished );
		this.Level.Show();
		
		this.Header.text = this.Level.LevelName;
	}
}
