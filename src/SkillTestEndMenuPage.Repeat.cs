/*
 * Shows the end page for a skill test. Show stores the task, sets the title and opens the page.
 * Populate then records metrics, hands the page to SuggestionsManager for the feedback text and
 * next action, and plays sounds chosen by the success ratio. The suggestion manager calls
 * ExecuteSuggestedAction with the chosen action, which leaves this page and opens the matching
 * page or replays the task. Back navigation goes through GameplayFlow before closing and possibly
 * showing the rate gate.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using PrivarenLib;
using PrivarenLib.Localization;
using Privaren.PDLC;
using DspDevelopment;

public class SkillTestEndMenuPage : AnimatedMenuPage<SkillTestEndMenuPage>
{
    public Text Title;
    public SkillTestEndSuggestionManager SuggestionsManager;
	public GameObject ReplayButton;

	public PlayableTask SkillTestTask { get; private set; }
	public Task SuggestedSkillTest { get; set; }

	public static void Show(PlayableTask SkillTestTask)
	{
		CreateInstance();
		Instance.ShowInstance(SkillTestTask);
	}
	
	public static void Hide()
	{
		if (Instance == null)
		{
			return;
		}
		
		Instance.Close();
	}

	/// <summary>
	/// The task is assigned before Open and Populate because Populate and the suggestion manager
	/// both read SkillTestTask.
	/// </summary>
	void ShowInstance(PlayableTask SkillTestTask)
	{
		this.SkillTestTask = SkillTestTask;
		Title.text = this.SkillTestTask.Title;

		Open();
		Populate();
	}

	void Populate()
	{
		bool playerFailed = ScoringHandler.Instance.PlayerFailedInSong();

		//Set first time signals
		if(!playerFailed)
		{
			if(!NewContentIndicators.ShowRedDotForSongs.HasValue)
			{
				NewContentIndicators.ShowRedDotForSongs = true;
			}
			
			if(!NewContentIndicators.ShowRedDotForChallenges.HasValue)
			{
				NewContentIndicators.ShowRedDotForChallenges = true;
			}
		}
		
		RateGate.CalculateShouldBeShown();




		SessionMetrics.AddCurrentSong(playerFailed ? "failed" : "succeeded");

		SongMetricsHandler.CompleteSongCommand(SkillTestTask.Song);

		// Feedback is requested before the NoFeedbackToUser return so the manager can still apply
		// its neutral state in that mode.
		SuggestionsManager.DoSkilltestFeedback(this);

		if (AdLessonController.Instance.NoFeedbackToUser)
		{
			return;
		}

		// A ratio above 0.6 raises a full medal. Sounds are fail when the song was failed or the
		// ratio is below 0.5, normal from 0.5 up to 0.6, and success otherwise. Exactly 0.6 gets
		// success sounds but no medal.
		EvaluationSummary evaluationSummary = EvaluationSummary.Create(ScoringHandler.Instance.CurrentSongRecords, 0.6F);
		
		//3star animation
		if(evaluationSummary.SuccessRatio > 0.6f) {
			SkillTestTask.RaiseMedal(medal: 1F, showStarAnimation: true, playPerfectSound: true);
		}

		if(playerFailed || evaluationSummary.SuccessRatio < 0.5f) {
			SuggestionsManager.PlayFailSounds();
		}
		else if(evaluationSummary.SuccessRatio < 0.6f) {
			SuggestionsManager.PlayNormalSounds();
		}
		else
			SuggestionsManager.PlaySuccessSounds();
	}
	
	/// <summary>
	/// TakeNextSkillTest depends on SuggestedSkillTest, which the suggestion manager sets. Continue
	/// and BackToLesson fall to the default and leave like the back button.
	/// </summary>
	public void ExecuteSuggestedAction(SkillTestEndSuggestionManager.Action action)
	{

		switch(action) {

			case SkillTestEndSuggestionManager.Action.TakeNextSkillTest:
				//Close skilltest end page
				OnBackPressed();
				//Open next skilltest
				MissionMenuPage.Show(SuggestedSkillTest);
				break;

			case SkillTestEndSuggestionManager.Action.TryAgain:
			case SkillTestEndSuggestionManager.Action.RetrySkillTest:
				OnReplayClicked();
				break;

			case SkillTestEndSuggestionManager.Action.BackToMissions:

				OnBackPressed();
				MenuManager.Instance.HideMenus();
				TopMenuPage<SyllabusMenuPage>.Show();

				break;

			case SkillTestEndSuggestionManager.Action.TroubleshootAudio:
				TroubleshootMenu<TroubleshootInputMenu>.Show();
				break;

			case SkillTestEndSuggestionManager.Action.OpenTuner:
				MainGameplayController.Instance.OpenTuner(showSteadyIndicator: true);
				break;

			default:
				OnBackPressed();
				break;
		}
	}
	
	
	public void OnReplayClicked() {
		Close();
		SkillTestTask.Replay();
	}

    /// <summary>
    /// The page closes before the rate gate menu may open.
    /// </summary>
    void CloseAndShowRateGate()
    {
        Close();

        if (RateGate.ShouldBeShown())
        {
            SimpleMenuPage<RateGateMenu>.Show();
        }
    }

    public override void OnBackPressed()
    {
        GameplayFlow.PerformEndOfGameCallback(CloseAndShowRateGate);
    }
}
