using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class FindNoteMenuPage : AnimatedMenuPage<FindNoteMenuPage>
{
    public Text Header;
	public FindNoteLevel Level;
	public bool TestLocally;
	public string DataExample;

	private FindNoteLevelData gameData;
	private MinigameTask task;
	private bool initialized;
	/// <summary>
	/// The pattern here is similar and not similar to the main menu page controller.
	/// The elements here are initialized synchronously, ie they are all prepared to
	/// either start their entrance or appear instantly.  On the other hand, the
	/// animations that happen afterwards are asynchronous since they don't need to be
	/// done in a precise order like with the MainMenuPage
	/// </summary>
	public static void Show(MinigameTask task = null, bool testLocally = false)
	{
		CreateInstance();
		Instance.ShowInstance(task, testLocally);
	}

	private void ShowInstance(MinigameTask task, bool testLocally = false)
	{
		// Or-assigned so a flag already set on the page stays on.
		TestLocally |= testLocally;
		this.task = task;
		Open();

		if (TestLocally) {
			gameData = JsonConvert.DeserializeObject<FindNoteLevelData>(DataExample);
		} else {
		    // The task title replaces the title in the level data.
		    gameData = task.GameData as FindNoteLevelData;
           gameData.Title = task.Title;
        }
	}

	public static void Hide()
	{
		if (Instance == null) {
			return;
        }

		Instance.Close();
	}

	public override void OnBackPressed()
	{
		// Both the back button and a finished level go through this path, so the result is always
		// reported after 0.3 s.
		this.SafelyStartDelayedCoroutine(0.3f, SaveAndExit);
	}

	void SaveAndExit()
	{
		if (TestLocally == false) {
			// Completion is a ratio, e.g. 2 of 3 notes gives about 0.67.
			task.SetTaskStatus((float)Level.NotesFound / (float)Level.TotalNotesNeeded, Level.StarCount, true, true, false);
			MinigameEndMenuPage.Show(task);
		}

		Hide ();
	}

	void LevelFinished()
	{
		OnBackPressed();
	}

	void ShowLevel(FindNoteLevelData levelData)
	{
		Level.Initialize(levelData, LevelFinished);
		Level.Show();
        Header.text = Level.LevelName;
    }

	#region Monobehaviour
	protected override void Update ()
	{
		// The level starts on the first Update, after ShowInstance has set gameData.
		if(!initialized) {
			ShowLevel(gameData);
			initialized = true;
		}
		base.Update();
	}
	#endregion
}
