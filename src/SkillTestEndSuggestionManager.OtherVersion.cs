/*
 * Decides what to suggest after a skill test. DoSkilltestFeedback is called by the end page and
 * stores that page. When feedback is suppressed it shows a neutral grey state. Otherwise it
 * evaluates the test to set colours, the description and a suggested Action, and a notification
 * error may replace that action. SetNextAction stores the final action, plays its voice line after
 * a delay and labels the button. NextActionClicked passes the stored action back to the page's
 * ExecuteSuggestedAction.
 */
using UnityEngine;
using UnityEngine.UI;
using PrivarenLib;
using System;
using Privaren.PDLC;

public class SkillTestEndSuggestionManager : SuggestionManager
{
	private const float VoiceOverDelaySeconds = 3f;

	public GameObject SuccessRoot;
	public GameObject FailRoot;
	public GameObject NextActionButton;
	public Text NextActionText;
	public Text Description;
	public Graphic[] ColoredGraphics;

	/// <summary>
	/// Negative values are troubleshooting actions; the notification error's value is cast straight
	/// to this enum, so its numbers must line up with these members.
	/// </summary>
	public enum Action : int
	{
		TryAgain			= -3,
		TroubleshootAudio	= -2,
		OpenTuner			= -1,

		Continue			= 0,
		TakeNextSkillTest	= 1,
		RetrySkillTest		= 2,
		BackToMissions		= 3,
		BackToLesson		= 4,
	}

	/// <summary>
	/// Written only by SetNextAction and read when the button is clicked.
	/// </summary>
	private Action nextAction;
	public SkillTestEndMenuPage SkillTestEndMenuPage { get; private set; }

	/// <summary>
	/// Valid only after DoSkilltestFeedback has stored the page.
	/// </summary>
	public PlayableTask SkillTestTask
	{
		get { return SkillTestEndMenuPage.SkillTestTask; }
	}

	public void DoSkilltestFeedback(SkillTestEndMenuPage skillTestEndMenuPage)
	{
		SkillTestEndMenuPage = skillTestEndMenuPage;

		if (AdLessonController.Instance.NoFeedbackToUser)
		{
			SuccessRoot.SetActive(false);
			FailRoot.SetActive(false);

			foreach (Graphic neutralColorGraphic in ColoredGraphics)
			{
				neutralColorGraphic.color = ColoursInUse.Grey6;
			}

			Description.text = "You will not receive feedback until your next lesson is available";

			return;
		}

		Action suggestion = HandleSkilltestFeedback();
		var notificationError = GetNotificationError();

		// A notification error replaces the suggestion unless the test went well. RetrySkillTest
		// plus an error becomes the error's action, while Continue or TakeNextSkillTest is kept.
		if (notificationError.HasValue)
		{

			bool overrideNotificationAction = suggestion == Action.Continue || suggestion == Action.TakeNextSkillTest;

			if (overrideNotificationAction)
			{
				SetNextAction(suggestion);
			}
			else
			{
				SetNextAction((Action)notificationError.Value);
			}

		}
		else
		{
			SetNextAction(suggestion);
		}
	}

	private Action HandleSkilltestFeedback()
	{
		EvaluationSummary EvaluationSummary = EvaluationSummary.Create(ScoringHandler.Instance.CurrentSongRecords, 0.6f);

		// Passing needs both no failure in the song and the summary's Passed.
		bool passed = !ScoringHandler.Instance.PlayerFailedInSong() && EvaluationSummary.Passed;

		SuccessRoot.SetActive(passed);
		FailRoot.SetActive(!passed);

		foreach (Graphic coloredGraphic in ColoredGraphics)
		{
			ButtonAnimator.ChangeGraphicColor(coloredGraphic, passed ? ColoursInUse.Green : ColoursInUse.Orange);
		}

		if (!passed)
		{
			// A failed test at a ratio of at least 0.5 suggests a retry. Lower ratios send the
			// player back to the lesson while a stage is running, or to missions otherwise.
			if (EvaluationSummary.SuccessRatio >= 0.5f)
			{
				Description.text = string.Format("Almost there! You need to get {0} more notes right to unlock new missions!",
					EvaluationSummary.MoreNotesNeededToPass);
				return Action.RetrySkillTest;

			}
			else
			{
				Description.text = string.Format("Oh well. You only got {0} of {1} notes right this time, but don’t worry, there’s plenty songs for your level!",
					EvaluationSummary.TotalCorrectlyPlayedEvents, EvaluationSummary.TotalEvents);

				return AppInfoProvider.IsStageRunning ? Action.BackToLesson : Action.BackToMissions;
			}
		}
		else if (EvaluationSummary.SuccessRatio > 0.85f)
		{
			Task currentTask = MissionProgress.CurrentMission;
			Task nextTask;

			if (currentTask.Level == 1)
			{
				nextTask = currentTask.GetNextPerformanceTask("Lead");
			}
			else
			{
				nextTask = SkillTestTask.ParentMission.GetNextPerformanceTask(currentTask.Category);
			}

			if (nextTask != null)
			{
				Description.text = string.Format("Impressive! You got {0} of {1} notes right.\r\nWant some extra challenge?",
					EvaluationSummary.TotalCorrectlyPlayedEvents, EvaluationSummary.TotalEvents);

				// Stored on the page because ExecuteSuggestedAction opens this task for
				// TakeNextSkillTest.
				SkillTestEndMenuPage.SuggestedSkillTest = nextTask;

				return Action.TakeNextSkillTest;
			}
		}

		Description.text = string.Format("Skill test passed! You got {0} of {1} notes right and unlocked new missions!",
			EvaluationSummary.TotalCorrectlyPlayedEvents, EvaluationSummary.TotalEvents);
		return Action.Continue;
	}

	/// <summary>
	/// True when the perfect part count equals the record count, which includes zero records.
	/// </summary>
	private bool PlayedAllPartsPerfectly()
	{
		int perfectPartsCount = ScoringHandler.Instance.HowManyPerfectPartsInCurrentlyPlayedSong();
		int totalPartsCount = ScoringHandler.Instance.CurrentSongRecords.Count;
		bool playedAllPartsPerfectly = (perfectPartsCount == totalPartsCount);
		return playedAllPartsPerfectly;
	}

	/// <summary>
	/// MasterLevel is floored first, so 3.9 counts as level 3; the result is false when there is no
	/// current profile.
	/// </summary>
	private bool UserLevelHigherThanSongLevel() {

		bool higherLevel = false;

		Profile profile = ProfileManager.Instance.Current;
		
		if (profile != null)
		{
			int userlevel = (int)(Mathf.Floor(profile.MasterLevel));
			int songlevel = MainGameplayController.Instance.LoadedSongData.Level;
			if(userlevel > songlevel)
				higherLevel = true;
		}

		return higherLevel;
	}
	
	
	
	/// <summary>
	/// While a stage runs, TakeNextSkillTest and BackToMissions become Continue before anything
	/// else, so the label and voice match the action actually stored.
	/// </summary>
	private void SetNextAction(Action action)
	{
		if (AppInfoProvider.IsStageRunning)
		{
			switch (action)
			{
				case Action.TakeNextSkillTest:
				case Action.BackToMissions:
					action = Action.Continue;
					break;
			}
		}

		nextAction = action;
		VoiceOverPlayer.Voice? voice = GetActionVoice(nextAction);
		if (voice != null)
		{
			PlayVoice(voice.Value);
		}
		NextActionText.text = GetActionText(nextAction);
	}

	private string GetActionText(Action action)
	{
		switch (action)
		{
			case Action.TryAgain:
				return "Try again";
			case Action.TroubleshootAudio:
				return "Troubleshooting";
			case Action.OpenTuner:
				return "Check tuning";

			case Action.TakeNextSkillTest:
				return "Take next skill test";
			case Action.RetrySkillTest:
				return "Retry skill test";
			case Action.BackToMissions:
				return "Back to missions";
			case Action.BackToLesson:
				return "Back to lesson";
			case Action.Continue:
			default:
				return "Continue";
		}
	}

	private VoiceOverPlayer.Voice? GetActionVoice(Action action)
	{
		switch (action)
		{
			case Action.TryAgain:
				// The integer Range excludes 3, giving 0, 1 or 2, so DoBetter plays one time in
				// three and TryAgain two in three.
				int voice = UnityEngine.Random.Range(0, 3);
				if (voice == 0)
					return VoiceOverPlayer.Voice.SES_DoBetter;
				return VoiceOverPlayer.Voice.SES_TryAgain;

			case Action.TakeNextSkillTest:
				return VoiceOverPlayer.Voice.SES_AnotherTest;
			case Action.RetrySkillTest:
				return VoiceOverPlayer.Voice.SES_AlmostPass;
			case Action.BackToMissions:
			case Action.BackToLesson:
				return VoiceOverPlayer.Voice.SES_TooHard;
			case Action.Continue:
				return VoiceOverPlayer.Voice.SES_UnlockContent;
			// The troubleshooting and tuner actions play no voice.
			default:
				return null;
		}
	}

	public void NextActionClicked()
	{
		SkillTestEndMenuPage.ExecuteSuggestedAction(nextAction);
	}

	/// <summary>
	/// Every voice played through this manager waits VoiceOverDelaySeconds.
	/// </summary>
	protected override void PlayVoice(VoiceOverPlayer.Voice voice)
	{
		PlayVoice(voice, VoiceOverDelaySeconds);
	}
}
