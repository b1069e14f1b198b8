/*
 * Show first grades the two onboarding scores with GetResult. A fully skipped result only reports
 * analytics and calls the callback with false, without opening a page. Otherwise ShowInstance sets
 * the title, colour, recording type and one button group for the stage. It then opens the page and
 * starts a coroutine that fills in timing and accuracy, plays the end sound and raises the three
 * level displays in turn. The onboardingState and finishedCallback fields are stored before the
 * coroutine or buttons read them; continue and back report false, restart reports true.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The result page after the onboarding rounds. It animates the Lead, Rhythm and Privaren levels
/// one after another and offers retry, continue or troubleshooting.
/// </summary>
public class OnboardingEvaluationMenuPage : AnimatedMenuPage<OnboardingEvaluationMenuPage>
{
    public enum Stage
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

    private Action<bool> finishedCallback;

    public static void Show(OnboardingState state, Action<bool> finishedCallback)
    {
        Stage stage = GetResult(state);
        if (stage == Stage.Skipped)
        {
            EvaluationAnalytics.EvaluationSkipped();
            finishedCallback(false);
        }
        else
        {
            CreateInstance();
            Instance.ShowInstance(state, stage, finishedCallback);
        }
    }

	/// <summary>
	/// Any stage other than Good, Average or Bad throws; Show filters out Skipped before calling
	/// here.
	/// </summary>
	private void ShowInstance(OnboardingState state, Stage stage, Action<bool> finishedCallback)
	{
		onboardingState = state;
		this.finishedCallback = finishedCallback;

		// All three displays start at 0 with reset set, so the coroutine's later calls raise them
		// from zero rather than from an earlier showing's levels.
		LeadLevelController.Reset(0, reset: true);
		RhythmLevelController.Reset(0, reset: true);
		PrivarenLevelController.Reset(0, reset: true);

		switch (stage)
		{
			case Stage.Good:
				TitleText.text = "Awesome!";
				TitleText.color = Colors.Green;
				ScreenRecorder.StartRecording(RecordingType.EvaluationScreen);
				break;
			case Stage.Average:
				TitleText.text = "Well done!";
				TitleText.color = Colors.Green;
				ScreenRecorder.StartRecording(RecordingType.EvaluationRetake);
				break;
			case Stage.Bad:
				TitleText.text = "Something went wrong?";
				TitleText.color = Colors.Orange;
				ScreenRecorder.StartRecording(RecordingType.EvaluationError);
				break;
			default:
				throw new NotSupportedException();
		}

		LeadText.text = NameManager.GetDisplayName("Lead") + " Level";
        RhythmText.text = NameManager.GetDisplayName("Rhythm") + " Level";

        // A Bad stage hides the score block and the second ray, and shows a question mark in place
        // of the medal.
        ScoresRoot.SetActive(stage != Stage.Bad);
		Ray2.gameObject.SetActive(stage != Stage.Bad);
        MedalQuestionMark.SetActive(stage == Stage.Bad);

        bool canRestart = HomeContext.OnboardingSongs.PlayerCanRestart;

		// Exactly one button group ends up active. With restarts allowed it is the group matching
		// the stage; otherwise it is the no-retry group.
		BadButtons.SetActive(canRestart && stage == Stage.Bad);
		AverageButtons.SetActive(canRestart && stage == Stage.Average);
		GoodButtons.SetActive(canRestart && stage == Stage.Good);
		NoRetryButtons.SetActive(!canRestart);

		// The remaining restart count goes into every retries label, and only when restarting is
		// allowed.
		if (HomeContext.OnboardingSongs.PlayerCanRestart)
		{
			var restartsLeftString = HomeContext.OnboardingSongs.RestartsLeft.ToString();
			foreach (var retriesText in RetriesTexts)
			{
				retriesText.text = restartsLeftString;
			}
		}

		Open();
		// Stopping earlier coroutines keeps a second showing from running two score animations at
		// once.
		StopAllCoroutines();
		StartCoroutine(UpdateScoreCoroutine());
		EvaluationAnalytics.EvaluationShown(onboardingState.AchievedLeadLevel, onboardingState.AchievedRhythmLevel, onboardingState.AchievedPrivarenLevel);
	}

    public static void Hide()
    {
        if(Instance == null)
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

    /// <summary>
    /// Timing and accuracy are each the mean of the lead and rhythm values, shown as whole
    /// percentages by truncation. For example, timings 0.8 and 0.65 average 0.725 and display as
    /// 72.
    /// </summary>
    private IEnumerator UpdateScoreCoroutine()
    {
        var timing = (onboardingState.LeadScore.Timing + onboardingState.RhythmScore.Timing) / 2f;
        TimingText.text = ((int)(timing * 100)).ToString();

        var accuracy = (onboardingState.LeadScore.Accuracy + onboardingState.RhythmScore.Accuracy) / 2f;
        AccuracyText.text = ((int)(accuracy * 100)).ToString();
        sounds.PlayEndSound();

		// After a two-second pause the displays rise in the order lead, rhythm, Privaren. Each one
		// waits until the previous stops animating, and its sound plays only if it reached a level
		// above 0.
		yield return new WaitForSeconds(2);

        LeadLevelController.Reset(onboardingState.AchievedLeadLevel,
            reset: false);
        while (LeadLevelController.Animating)
        {
            yield return null;
        }
        if (LeadLevelController.Level > 0)
        {
            sounds.PlayLevelSound(EvaluationMenuSounds.LevelType.Lead);
        }

        RhythmLevelController.Reset(onboardingState.AchievedRhythmLevel, reset: false);
        while (RhythmLevelController.Animating)
        {
            yield return null;
        }
        if (RhythmLevelController.Level > 0)
        {
            sounds.PlayLevelSound(EvaluationMenuSounds.LevelType.Rhythm);
        }

        PrivarenLevelController.Reset(onboardingState.AchievedPrivarenLevel,
            reset: false);
        while (PrivarenLevelController.Animating)
        {
            yield return null;
        }
        if (PrivarenLevelController.Level > 0)
        {
            sounds.PlayLevelSound(EvaluationMenuSounds.LevelType.Privaren);
        }
    }

    /// <summary>
    /// Hides the page before reporting; false tells the caller to move on without restarting.
    /// </summary>
    public void OnContinueSelected()
    {
		Hide();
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

    /// <summary>
    /// Opens help matching the last gameplay notification: the input or clipping troubleshooting
    /// menu, the tuner, or an instrument-specific help page for anything else.
    /// </summary>
    public void OnTroubleshootingSelected()
    {
        switch (GameplayStatusNotifierUI.LastNotification)
        {
			case GameplayStatusNotifierUI.NotificationType.NoMic:
            case GameplayStatusNotifierUI.NotificationType.CannotHear:
                TroubleshootMenu<TroubleshootInputMenu>.Show();
                break;
            case GameplayStatusNotifierUI.NotificationType.ClippingSignal:
                TroubleshootMenu<TroubleshootClippingMenu>.Show();
                break;
            case GameplayStatusNotifierUI.NotificationType.NotInTune:
                MainGameplayController.Instance.OpenTuner(false);
                break;
            default:
                ShowHelpURL();
                break;
        }
    }

    /// <summary>
    /// Piano and ukulele each get their own article; every other instrument falls back to the
    /// guitar one.
    /// </summary>
    private void ShowHelpURL()
    {
        if (ProfileManager.CurrentInstrument == Instrument.Piano)
        {
            UrlOpener.Open("https://help.example/hc/en-us/articles/205909051-Piano-sound-recognition-issues");
        }
        else if (ProfileManager.CurrentInstrument == Instrument.Ukulele)
        {
            UrlOpener.Open("https://help.example/hc/en-us/articles/206620989-Ukulele-sound-recognition-issues");
        }
        else
        {
            UrlOpener.Open("https://help.example/hc/en-us/articles/201576782-Guitar-problems");
        }
    }

    /// <summary>
    /// Skipped needs both rounds skipped with exactly zero accuracy in each. Otherwise the summed
    /// levels are compared with the two skills added minus 2. Lead and rhythm skills of 3 give 4,
    /// so a level sum of 5 is Good; a null skill never gives Good.
    /// </summary>
    private static Stage GetResult(OnboardingState state)
    {
        if (state.LeadScore.Skipped && state.RhythmScore.Skipped && state.LeadScore.Accuracy == 0 && state.RhythmScore.Accuracy == 0)
        {
            return Stage.Skipped;
        }

        var score = state.LeadScore.Level + state.RhythmScore.Level;

        int? skill = state.GetLeadSkill() + state.GetRhythmSkill() - 2;

        if (skill != null && score >= skill.Value)
        {
            return Stage.Good;
        }
        else if (score < 1 && HomeContext.OnboardingSongs.PlayerCanRestart)
        {
            return Stage.Bad;
        }
        else
        {
            return Stage.Average;
        }
    }
}
