/*
 * Shows the results page after a breakout minigame. It formats the score, picks a title line from
 * the task's star count and plays every configured confetti effect. For a non-dummy profile it
 * asks Progress for the stored best score, and LoadPreviousScore then shows the best line and
 * saves the new score if it is higher. Both buttons close the page, and Go Again reopens the game
 * page for the same task.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Privaren.Models;

public class BreakOutSuccessMenuPage : AnimatedMenuPage<BreakOutSuccessMenuPage>
{
	private const string FinalScoreText = "{0} Your final score is...";
	private const string EpicRunText = "Epic run!";
	private const string GoodStartText = "Good start.";
	private const string BetterLuckText = "Better luck next time.";
	private const string BestText = "{0}BEST - {1}";
	private const string NewText = "NEW ";

	[SerializeField]
	private Text titleText;
	[SerializeField]
	private Text scoreText;
	[SerializeField]
	private Text bestText;
	[SerializeField]
	private ConfettiParticlesEffect[] successParticles;

	private Task task;
	private int currentScore;

	public static void Show(Task task, int score)
	{
		BreakOutSuccessMenuPage menu = BreakOutSuccessMenuPage.CreateInstance();
		menu.ShowInstance(task, score);
	}

	private void ShowInstance(Task task, int score)
	{
		this.task = task;
		this.currentScore = score;

		NumberFormatInfo formatInfo = (NumberFormatInfo)System.Globalization.CultureInfo.InvariantCulture.NumberFormat.Clone();
		formatInfo.NumberGroupSeparator = " ";
		// Pads to at least six digits and groups them with spaces, so 4200 becomes "004 200" and
		// 1234567 becomes "1 234 567".
		scoreText.text = score.ToString("000,000", formatInfo);
		// The best line stays hidden until LoadPreviousScore runs, so a dummy profile never sees
		// it.
		bestText.gameObject.SetActive(false);
		string newTitleText = string.Empty;
		// Zero or one star gives the "better luck" line, two gives "good start", and any higher
		// count gives "epic run".
		switch (task.Stars)
		{
			case 0:
			case 1:
				newTitleText = string.Format(FinalScoreText, BetterLuckText);
				break;
			case 2:
				newTitleText = string.Format(FinalScoreText, GoodStartText);
				break;
			default:
				newTitleText = string.Format(FinalScoreText, EpicRunText);
				break;
		}
		titleText.text = newTitleText;

		if (!ProfileManager.Instance.IsDummyProfile)
		{
			Progress.LoadMinigameScore(task, LoadPreviousScore, false);
		}

		Open();

		for (int i = 0; i < successParticles.Length; i++)
		{
			Vector3 location = successParticles[i].transform.position;
			successParticles[i].ShowParticles(location);
		}
	}

	void LoadPreviousScore(int previousScore)
	{
		string scoreString = string.Empty;
		NumberFormatInfo formatInfo = (NumberFormatInfo)System.Globalization.CultureInfo.InvariantCulture.NumberFormat.Clone();
		formatInfo.NumberGroupSeparator = " ";

		// The comparison is strict, so an equal score shows the old best without "NEW" and is not
		// saved again.
		if (currentScore > previousScore)
		{
			scoreString = string.Format(BestText, NewText, currentScore.ToString("000,000", formatInfo));
			Progress.SetMinigameScore(task, currentScore);
		}
		else
		{
			scoreString = string.Format(BestText, string.Empty, previousScore.ToString("000,000", formatInfo));
		}
		bestText.text = scoreString;
		bestText.gameObject.SetActive(true);
	}

	public void OnContinueButtonPressed()
	{
		Close();
	}

	public void OnGoAgainButtonPressed()
	{
		Close();
		// The `as` cast passes null when the task is not a MinigameTask.
		BreakOutMenuPage.Show(LanleTor.Instance.GetExerciseSong().GetWelEvaluator(), task as MinigameTask);
	}
}
