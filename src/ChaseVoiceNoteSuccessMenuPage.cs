/*
 * Shows the success page after a voice-note chase exercise, with the exercise description and the
 * amount shown as a full score. The stored task lets the go-again button reopen the chase page
 * with the same task.
 */
using UnityEngine;
using UnityEngine.UI;
using Privaren.Models;

public class ChaseVoiceNoteSuccessMenuPage : AnimatedMenuPage<ChaseVoiceNoteSuccessMenuPage>
{
	[SerializeField]
	private Text exerciseNumberText;

	[SerializeField]
	private Text exerciseDescriptionText;

	private Task task;

	public static void Show(Task task, int amount, string exerciseDescription)
	{
		MenuPage<ChaseVoiceNoteSuccessMenuPage>.CreateInstance(null).ShowInstance(task, amount, exerciseDescription);
	}

	private void ShowInstance(Task task, int amount, string exerciseDescription)
	{
		this.task = task;
		exerciseDescriptionText.text = exerciseDescription;
		// Both placeholders use the same argument, so an amount of 5 shows "5/5".
		exerciseNumberText.text = string.Format("{0}/{0}", amount);
		Open();
	}

	public void OnContinueButtonPressed()
	{
		Close();
	}

	public void OnGoAgainButtonPressed()
	{
		// The "as" cast passes null when the task is not a MinigameTask.
		ChaseVoiceNoteMenuPage.Show(task as MinigameTask, LanleTor.Instance.GetExerciseSong().GetWelEvaluator());
		Close();
	}
}
