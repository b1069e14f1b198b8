/*
 * Editor page controls: Show creates and opens the page instance, Hide closes it only if one
 * exists, and the handlers save the loaded song or leave gameplay.
 */
using UniRx;

public class SongEditorControls : MenuPage<SongEditorControls>
{
	public static void Show()
	{
		MenuPage<SongEditorControls>.CreateInstance( null );
		MenuPage<SongEditorControls>.Instance.Open();
	}

	public static void Hide()
	{
		if( MenuPage<SongEditorControls>.Instance == null )
		{
			return;
		}

		MenuPage<SongEditorControls>.Instance.Close();
	}

	#region Event handles

	public void OnSaveEditorSong()
	{
		var gameplayController = MainGameplayController.Instance;

		// Gameplay is paused before the save page opens over it.
		gameplayController.Pause( true );

		// The as cast passes null when the loaded exercise data is not XmlExerciseData.
		SongSavePage.ShowForSong( gameplayController.LoadedSongData, gameplayController.LoadedExerciseData as XmlExerciseData );
	}

	public void OnBackFromSongEditor()
	{
		MainGameplayController.Instance.ExitMainGameplay();
	}
	#endregion
}
