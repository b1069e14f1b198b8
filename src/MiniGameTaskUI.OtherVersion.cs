/*
 * Shows a "minigame" or "action" task's panel and starts it on play. Populate enables the play
 * button only for those two types when the task is unlocked or development mode is on, and greys
 * the icon for locked tasks. Play first yields to the hard paywall, then passes StartActionPlay to
 * fTNRKGe.DPTAAWf as a bool callback for action tasks, and replays minigame tasks directly.
 * StartActionPlay sets the current task, schedules the task's script to run after 0.3 seconds, and
 * re-enables the back button after 1 second.
 */
using UnityEngine;
using UnityEngine.UI;

public class MiniGameTaskUI : TaskUI {

	public Image Icon;
	public Fader Content;
	public EarPuzzleLevelBar LevelBar;

	private const float TimeBeforeGenericLoading = 0.3f;
	private const float TimeBeforeLoadingMinigame = 1f;

	/// <summary>
	/// Null when Task is not a MinigameTask, because it uses an as cast.
	/// </summary>
	public MinigameTask MiniGameTask { get { return Task as MinigameTask; } }


	protected override void Populate (bool showCompletionTransitionOnFirstCompletion) {
		base.Populate(showCompletionTransitionOnFirstCompletion);
		
		Description.text = Task.Description;
		Content.Show();

		// TaskItemView and TaskMenuPage also route "interactive_video" and "teacher_selection" to
		// this panel, but those types get the not-available label here instead of a play button.
		bool isMinigameTask = Task.Type == "minigame" || Task.Type == "action";
		bool taskAvailable = isMinigameTask && (!Task.IsLocked || PrivarenSettings.DevelopmentMode);
		EnablePlayButton(taskAvailable);

		if (Icon != null) {
			Color32 dynaColor = Task.IsLocked ? Colors.Grey6 : Colors.White;
			ButtonAnimator.ChangeGraphicColor(Icon, dynaColor);
		}
	}
	
	protected override void Play() {
		if (HardPaywallMenuPage.ShouldBeShown()) {
			HardPaywallMenuPage.Show();
			return;
		}
		
		switch(Task.Type) {
		case "action": 	
			// StartActionPlay does nothing unless it is called back with true.
			fTNRKGe.DPTAAWf(StartActionPlay); 
			break;
		case "minigame": 
			StartMinigamePlay(); 
			break;
		}

		// Raised after the switch for any type, without waiting for the action callback.
		OnTaskPlayStarted();
	}
	
	private void StartActionPlay(bool canPlay) {
		// A false answer ends here: no loading screen, no script, and the back button is left as
		// it was.
		if (!canPlay) {
			return;
		}
		
		// ensure back button is disabled while loading
		SingletonBehaviour<MenuManager>.Instance.BackButtonDisabled = true;
		
		var action = Task as ActionTask;
		
		CurrentState.CurrentTask = Task;
		// The loading screen is shown at once only for actions with a song id, but the delayed
		// step below activates an existing loading screen in every case.
		if(!string.IsNullOrEmpty(action.SongId)) {
			GenericLoadingScreen.Show(string.Empty, string.Empty, false);
		}
		
		CoroutineExtensions.SafelyStartDelayedCoroutine(SingletonBehaviour<CoroutineRunner>.Instance,
			TimeBeforeGenericLoading, 
			() => {
				ScriptRunner scriptRunner = SingletonBehaviour<ScriptRunner>.Instance;
				// The script run and the loading screen activation are each skipped when their
				// singleton instance is null.
				if(scriptRunner != null) {
					scriptRunner.Init(action.Script);
					scriptRunner.Run();
				}
				
				if(MenuPage<GenericLoadingScreen>.Instance != null) {
					MenuPage<GenericLoadingScreen>.Instance.gameObject.SetActive(true);
				}
			}
		);
		
		// re-enable back button to avoid disallow exiting application in some unpredictable scenario
		CoroutineExtensions.SafelyStartDelayedCoroutine(SingletonBehaviour<CoroutineRunner>.Instance,
			TimeBeforeLoadingMinigame, 
			() => { SingletonBehaviour<MenuManager>.Instance.BackButtonDisabled = false; }
		);
	}
	
	private void StartMinigamePlay() {
		MiniGameTask.Replay();
	}
}
