/*
 * Menu page holding the song editor's save and exit actions. Saving pauses gameplay first, then
 * opens the save page with the current song and score.
 */
using UniRx;

public class SongEditorControls : MenuPage<SongEditorControls>
{
	public static void Show()
	{
		CreateInstance(null).Open();
	}

	public static void Hide()
	{
		if(Instance == null)
		{
			return;
		}

		Instance.Close();
	}

	public void OnSaveEditorSong()
	{
		var gameplayController = MainGameplayController.Instance;
		
		gameplayController.Pause(true, true);

		SongSavePage.Show(gameplayController.SongAndScore, false, null);
	}

	public void OnBackFromSongEditor()
	{
		MainGameplayController.Instance.ExitMainGameplay().Subscribe();
	}
}
