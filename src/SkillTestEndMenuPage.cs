/*
 * Shows the end-of-skill-test page for a task. ShowInstance stores the task, sets the title, opens
 * the page and runs Populate, which seeds settings, prepares the rate gate, gets feedback from the
 * suggestion manager and scores the song. Suggested actions are routed through
 * ExecuteSuggestedAction, and going back passes through SongRatingGiver before the page closes and
 * the rate gate may show.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillTestEndMenuPage : AnimatedMenuPage<SkillTestEndMenuPage>
{
	public Text Title;

	public SkillTestEndSuggestionManager SuggestionsManager;

	public GameObject ReplayButton;

	public SkilltestMissionTask SkillTestTask { get; private set; }

	public Mission SuggestedSkillTest { get; set; }

	public static void Show(SkilltestMissionTask task)
	{
		MenuPage<SkillTestEndMenuPage>.CreateInstance();
		MenuPage<SkillTestEndMenuPage>.Instance.ShowInstance(task);
	}

	public static void Hide()
	{
		if (MenuPage<SkillTestEndMenuPage>.Instance == null)
		{
			return;
		}
		MenuPage<SkillTestEndMenuPage>.Instance.Close();
	}

	private void ShowInstance(SkilltestMissionTask task)
	{
		SkillTestTask = task;
		Title.text = SkillTestTask.Title;
		Open();
		Populate();
	}

	private void Populate()
	{
		var failed = SingletonBehaviour<ScoringHandler>.Instance.PlayerFailedInSong();
		// Only after a passed song, and only for flags that were never set, are the red dots
		// switched on, so a stored false is kept.
		if (!failed)
		{
			var showRedDotForSongs = PrivarenSettings.ShowRedDotForSongs;
			if (!showRedDotForSongs.HasValue)
			{
				PrivarenSettings.ShowRedDotForSongs = true;
			}
			var showRedDotForChallenges = PrivarenSettings.ShowRedDotForChallenges;
			if (!showRedDotForChallenges.HasValue)
			{
				PrivarenSettings.ShowRedDotForChallenges = true;
			}
		}
		RateGate.CalculateShouldBeShown();
		this.SuggestionsManager.DoSkilltestFeedback(this);
		// With feedback disabled the method returns here, so the task is not scored or completed
		// and no sound plays.
		if (AdLessonController.Instance.NoFeedbackToUser)
		{
			return;
		}
		var results = SkillTestResult.Create(SingletonBehaviour<ScoringHandler>.Instance.CurrentSongRecords, 0.6f);
		// A ratio above 0.6 completes the task. Failed or below 0.5 plays fail sounds, below 0.6
		// plays normal sounds, and anything else plays success sounds. E.g. 0.55 gives normal
		// sounds and no completion; exactly 0.6 gives success sounds but still no completion.
		if (results.SuccessRatio > 0.6f)
		{
			SkillTestTask.SetCompletion(1f, true, true);
		}
		if (failed || results.SuccessRatio < 0.5f)
		{
			this.SuggestionsManager.PlayFailSounds();
			return;
		}
		if (results.SuccessRatio < 0.6f)
		{
			this.SuggestionsManager.PlayNormalSounds();
			return;
		}
		this.SuggestionsManager.PlaySuccessSounds();
	}

	public void ExecuteSuggestedAction(SkillTestEndSuggestionManager.NextAction action)
	{
		switch (action)
		{
			// TroubleshootAudio and OpenTuner keep this page open; the other actions leave it
			// first, through OnBackPressed or Close.
			case SkillTestEndSuggestionManager.NextAction.TakeNextSkillTest:
				OnBackPressed();
				MissionMenuPage.Show(SuggestedSkillTest);
				return;
			case SkillTestEndSuggestionManager.NextAction.TryAgain:
			case SkillTestEndSuggestionManager.NextAction.RetrySkillTest:
				OnReplayClicked();
				return;
			case SkillTestEndSuggestionManager.NextAction.BackToMissions:
				OnBackPressed();
				TopMenuPage<SyllabusMenuPage>.Show();
				return;
			case SkillTestEndSuggestionManager.NextAction.TroubleshootAudio:
				TroubleshootMenu<TroubleshootInputMenu>.Show(null);
				return;
			case SkillTestEndSuggestionManager.NextAction.OpenTuner:
				SingletonBehaviour<MainGameplayController>.Instance.OpenTuner(true);
				return;
			default:
				OnBackPressed();
				return;
		}
	}

	public void OnReplayClicked()
	{
		Close();
		SkillTestTask.StartSkilltestSong();
	}

	private void CloseAndShowRateGate()
	{
		Close();
		if (RateGate.ShouldBeShown())
		{
			SimpleMenuPage<RateGateMenu>.Show();
		}
	}

	public override void OnBackPressed()
	{
		SongRatingGiver.PostRoutine(CloseAndShowRateGate);
	}
}
