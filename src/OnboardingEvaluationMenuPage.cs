/*
 * Shows the evaluation screen after the onboarding songs. Show first classifies the
 * OnboardingState with GetResult. A skipped run is reported to analytics and answered with
 * callback(false), and the page is never created. For any other result, the page sets its title,
 * voiceover, score visibility and button sets from the result and from whether restarts are
 * allowed. It then runs UpdateScoreCoroutine, which fills the three level displays one after
 * another with sounds. The stored callback is later called with true from restart, or with false
 * from continue or back, each time after Hide.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class OnboardingEvaluationMenuPage : AnimatedMenuPage<OnboardingEvaluationMenuPage>
{
	/// <summary>
	/// Skipped never reaches ShowInstance, because Show returns before creating the page.
	/// </summary>
	public enum EvaluationResult
	{
		Good,
		Average,
		Bad,
		Skipped
	}

	public AccumulatingLevelDisplayController LeadLevelController;
	public AccumulatingLevelDisplayController PrivarenLevelController;
	public AccumulatingLevelDisplayController RhythmLevelController;

	public Text TitleText;
	public Text LeadText;
	public Text RhythmText;
	public Text TimingText;
	public Text AccuracyText;
	public Text[] RetriesTexts;

	public GameObject ScoresRoot;
	public Image Ray1;
	public Image Ray2;

	public GameObject MedalQuestionMark;

	public GameObject BadButtons;
	public GameObject AverageButtons;
	public GameObject GoodButtons;
	public GameObject NoRetryButtons;

	private EvaluationMenuSounds sounds;

	private OnboardingState onboardingState;
	/// <summary>
	/// Receives true when the player chose to restart and false otherwise.
	/// </summary>
	private System.Action<bool> finishedCallback;

	public static void Show(OnboardingState state, System.Action<bool> callback)
	{
		EvaluationResult result = GetResult(state);

		if (result == EvaluationResult.Skipped)
		{
			OnboardingAnalytics.TrackWelcomeFreeSongsSkipped();
			callback(false);
			return;
		}

		CreateInstance();
		Instance.ShowInstance(state, result, callback);
	}

	private void ShowInstance(OnboardingState state, EvaluationResult result, System.Action<bool> callback)
	{
		onboardingState = state;
		finishedCallback = callback;

		// Each display is reset to 0 so that every opening starts empty before the coroutine
		// assigns the achieved levels.
		LeadLevelController.Reset(0f);
		RhythmLevelController.Reset(0f);
		PrivarenLevelController.Reset(0f);

		switch (result)
		{
			case EvaluationResult.Good:
			   TitleText.text = "Awesome!";
			   TitleText.color = Colors.Green;
			   VoiceOverPlayer.Play(VoiceoverType.EvaluationScreen, null);
			   break;
			case EvaluationResult.Average:
			   TitleText.text = "Well done!";
			   TitleText.color = Colors.Green;
			   VoiceOverPlayer.Play(VoiceoverType.EvaluationRetake, null);
			   break;
			case EvaluationResult.Bad:
			   TitleText.text = "Something went wrong?";
			   TitleText.color = Colors.Orange;
			   VoiceOverPlayer.Play(VoiceoverType.EvaluationError, null);
			   break;
			// Skipped is filtered out in Show, so only an unexpected enum value throws here.
			default:
			   throw new System.NotSupportedException();
		}

		LeadText.text = StringFormatter.GetCategoryName("Lead") + " Level";
		RhythmText.text = StringFormatter.GetCategoryName("Rhythm") + " Level";

		// A Bad result hides the scores and the second ray and shows the medal question mark in
		// their place.
		ScoresRoot.SetActive(result != EvaluationResult.Bad);
		Ray2.gameObject.SetActive(result != EvaluationResult.Bad);
		MedalQuestionMark.SetActive(result == EvaluationResult.Bad);

		bool playerCanRestart = OnboardingManager.OnboardingSongs.PlayerCanRestart;

		// Exactly one of the four button groups is active: the group matching the result when
		// restarts are allowed, otherwise NoRetryButtons.
		BadButtons.SetActive(playerCanRestart && result == EvaluationResult.Bad);
		AverageButtons.SetActive(playerCanRestart && result == EvaluationResult.Average);
		GoodButtons.SetActive(playerCanRestart && result == EvaluationResult.Good);
		NoRetryButtons.SetActive(!playerCanRestart);

		if (OnboardingManager.OnboardingSongs.PlayerCanRestart)
		{
			string restartsLeft = OnboardingManager.OnboardingSongs.RestartsLeft.ToString();
			foreach (Text t in RetriesTexts)
			{
				t.text = restartsLeft;
			}
		}

		Open();

		// Stops any score animation from an earlier Show so that two coroutines never write the
		// same displays.
		StopAllCoroutines();
		StartCoroutine(UpdateScoreCoroutine());

		OnboardingAnalytics.TrackOnWelcomeFreeSongsCompleted(onboardingState.AchievedLeadLevel, onboardingState.AchievedRhythmLevel, onboardingState.AchievedPrivarenLevel);
	}

	public static void Hide()
	{
		if (Instance == null)
		{
			return;
		}
		Instance.Close();
	}

	protected override void Awake()
	{
		base.Awake();

		sounds = GetComponent<EvaluationMenuSounds>();
	}

	private IEnumerator UpdateScoreCoroutine()
	{
		// Averages lead and rhythm and truncates to a whole percent: timings 0.8 and 0.65 give
		// 0.725, then 72.5, shown as 72.
		float timing = (onboardingState.LeadScore.Timing + onboardingState.RhythmScore.Timing) / 2f;
		TimingText.text = ((int)(timing * 100)).ToString();
		float accuracy = (onboardingState.LeadScore.Accuracy + onboardingState.RhythmScore.Accuracy) / 2f;
		AccuracyText.text = ((int)(accuracy * 100)).ToString();

		sounds.PlayEndSound();

		yield return new WaitForSeconds(2f);

		LeadLevelController.Level = onboardingState.AchievedLeadLevel;

		// Polls each frame until the display stops animating, so the three levels fill in sequence
		// rather than together.
		while (LeadLevelController.Animating)
		{
		   yield return null;
		}

		// The level sound plays only if the display ended above zero.
		if (LeadLevelController.Level > 0f)
		{
		   sounds.PlayLevelSound(EvaluationMenuSounds.SkillGroup.Lead);
		}

		RhythmLevelController.Level = onboardingState.AchievedRhythmLevel;

		while (RhythmLevelController.Animating)
		{
		   yield return null;
		}

		if (RhythmLevelController.Level > 0f)
		{
		   sounds.PlayLevelSound(EvaluationMenuSounds.SkillGroup.Rhythm);
		}

		PrivarenLevelController.Level = onboardingState.AchievedPrivarenLevel;

		while (PrivarenLevelController.Animating)
		{
		   yield return null;
		}

		if (PrivarenLevelController.Level > 0f)
		{
		   sounds.PlayLevelSound(EvaluationMenuSounds.SkillGroup.Privaren);
		}
	}

	public void OnContinueSelected()
	{
		Hide();
		// Hide runs before the callback, so the page is already closing when the caller reacts.
		finishedCallback(false);
	}

	public void OnRestartSelected()
	{
		Hide();
		finishedCallback(true);
	}

	public override void OnBackPressed()
	{
		OnContinueSelected();
	}

	public void OnTroubleshootingSelected()
	{
		// Routes help by the last gameplay notification: NoMic and CannotHear share the input
		// menu, and any unlisted status opens the instrument help page.
		switch (GameplayStatusNotifierUI.LastNotification)
		{
			case GameplayStatusNotifierUI.GamplayStatus.NoMic:
			case GameplayStatusNotifierUI.GamplayStatus.CannotHear:
			   TroubleshootMenu<TroubleshootInputMenu>.Show();
			   break;
			case GameplayStatusNotifierUI.GamplayStatus.ClippingSignal:
			   TroubleshootMenu<TroubleshootClippingMenu>.Show();
			   break;
			case GameplayStatusNotifierUI.GamplayStatus.NotInTune:
			   MainGameplayController.Instance.OpenTuner(false);
			   break;
			default:
			   ShowHelpURL();
			   break;
		}
	}

	/// <summary>
	/// Piano and Ukulele each get their own article, and any other instrument gets the third one.
	/// </summary>
	private void ShowHelpURL()
	{
		if (ProfileManager.CurrentInstrument == Instrument.Piano)
		{
			Application.OpenURL("https://help.example/hc/en-us/articles/205909051-Piano-sound-recognition-issues");
		}
		else if (ProfileManager.CurrentInstrument == Instrument.Ukulele)
		{
			Application.OpenURL("https://help.example/hc/en-us/articles/206620989-Ukulele-sound-recognition-issues");
		}
		else
		{
			Application.OpenURL("https://help.example/hc/en-us/articles/201576782-Guitar-problems");
		}
	}

	/// <summary>
	/// Skipped needs both skip flags set and both accuracies exactly 0. Good needs the level sum to
	/// reach the suggested sum minus 2. Bad needs a sum under 1 while restarts remain, so a low sum
	/// without restarts counts as Average.
	/// </summary>
	private static EvaluationResult GetResult(OnboardingState state)
	{
		if (state.LeadScore.Skipped && state.RhythmScore.Skipped && state.LeadScore.Accuracy == 0f && state.RhythmScore.Accuracy == 0f)
		{
		   return EvaluationResult.Skipped;
		}

		float levelSum = state.LeadScore.Level + state.RhythmScore.Level;
		// Lifted nullable addition: if either suggested level is null, the sum and goodThreshold
		// are null and Good cannot be returned. Example: suggested 5 and 4 give threshold 7, so
		// levels 3.5 and 4 (sum 7.5) are Good.
		int? maxLevelSum = state.GetSuggestedLeadSkillLevel() + state.GetSuggestedRhythmSkillLevel();
		int? goodThreshold = maxLevelSum - 2;

		if (goodThreshold.HasValue && levelSum >= (float)goodThreshold.Value)
		{
		   return EvaluationResult.Good;
		}

		if (levelSum < 1f && OnboardingManager.OnboardingSongs.PlayerCanRestart)
		{
		   return EvaluationResult.Bad;
		}

		return EvaluationResult.Average;
	}
}
