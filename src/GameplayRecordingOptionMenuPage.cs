/*
 * Shows a retry menu for the gameplay controller passed to Show, and each button logs an analytics
 * event with the song's id before it acts. Play and Practice set practice mode as needed, resume
 * gameplay and close the page; Record closes it and opens the recording menu with camera setup
 * requested.
 */
using Zenject;

public class GameplayRecordingOptionMenuPage : AnimatedMenuPage<GameplayRecordingOptionMenuPage> {
	private MainGameplayController gameplayController;
	private EvaluationInput args;

	public static void Show(MainGameplayController gameplayController) {
		CreateInstance().ShowInstance(gameplayController);
	}
	
	private void ShowInstance(MainGameplayController gameplayController) {
		this.gameplayController = gameplayController;
		Open();
	}
	
	[Inject]
	public void Initialize(EvaluationInput args) {
		this.args = args;
	}
	
	public void OnPlayButtonPressed() {
		Analytics.CustomEvent("Play", "MGPM Retry Recording Menu", args.LoadedSongData.Song.SongId, null);
		// Toggling happens only when the mode differs, so Play always resumes outside practice
		// mode.
		if (gameplayController.InPracticeMode) {
			gameplayController.TogglePracticeMode();
		}
		gameplayController.Play();
		Close();
	}
	
	public void OnPracticeButtonPressed() {
		Analytics.CustomEvent("Practice", "MGPM Retry Recording Menu", args.LoadedSongData.Song.SongId, null);
		// Likewise, Practice always resumes inside practice mode.
		if (!gameplayController.InPracticeMode) {
			gameplayController.TogglePracticeMode();
		}
		gameplayController.Play();
		Close();
	}
	
	public void OnRecordButtonPressed() {
		Analytics.CustomEvent("Record", "MGPM Retry Recording Menu", args.LoadedSongData.Song.SongId, null);
		Close();
		GameplayRecordingMenuPage.Show(true);
	}
}
