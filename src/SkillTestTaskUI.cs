/*
 * Shows a skill-test task's panel. Play is enabled only for the "skilltest" type when the task is
 * unlocked or development mode is on, and the icon turns grey when the task is locked. Play starts
 * the skill-test song after the paywall check and then raises the play-started event.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillTestTaskUI : TaskUI {

	public Image Icon;
	public Fader Content;

	protected override void Populate (bool showCompletionTransitionOnFirstCompletion) {
		base.Populate(showCompletionTransitionOnFirstCompletion);
		
		Description.text = Task.Description;
		Content.Show();

		bool isSkillTestTask = Task.Type == "skilltest";
		bool taskAvailable = isSkillTestTask && (!Task.IsLocked || PrivarenSettings.DevelopmentMode);
		EnablePlayButton(taskAvailable);

		if (Icon != null) {
			Color32 dynaColor = Task.IsLocked ? Colors.Grey6 : Colors.White;
			ButtonAnimator.ChangeGraphicColor(Icon, dynaColor);
		}
	}
	
	/// <summary>
	/// Returning for the paywall skips both the song start and the play-started event.
	/// </summary>
	protected override void Play() {
		if (HardPaywallMenuPage.ShouldBeShown()) {
			HardPaywallMenuPage.Show();
			return;
		}
		
		// Task has to be a SkilltestMissionTask here; Populate enables play only for the "skilltest" type.
		SkilltestMissionTask skillTestTask = Task as SkilltestMissionTask;
		skillTestTask.StartSkilltestSong();

		OnTaskPlayStarted();
	}
}
