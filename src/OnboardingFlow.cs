/*
 * Drives onboarding from static state. Each entry into ContinueOnboarding checks the
 * OnboardingState fields in a fixed order and shows the first unfinished step. That step's
 * callback records the answer and calls ContinueOnboarding again. Once every check passes,
 * completion is recorded and the onboarding pages close. A registration run saves the state at
 * each step and ends on the welcome-back screen leading to the game.
 */
using System;
using UnityEngine;
using Privaren;

public static class OnboardingFlow
{
	private static bool inOnboardingFlow;

	private static bool inOnboardingForRegistration;

	private static OnboardingState onboardingState;

	/// <summary>
	/// Passed to AnalyticsOnboardingStep when a run starts and when leave events fire;
	/// NewbieConfirmation appears twice.
	/// </summary>
	private static readonly OnboardingStep[] STEPS = new OnboardingStep[9]
	{
		OnboardingStep.ExperienceLevel,
		OnboardingStep.NewbieConfirmation,
		OnboardingStep.SkillBubblesComplete,
		OnboardingStep.NewbieConfirmation,
		OnboardingStep.NewbieRightString,
		OnboardingStep.NewbieTuneComplete,
		OnboardingStep.TuningSkipped,
		OnboardingStep.EvaluationScreen,
		OnboardingStep.HomeView
	};

	public static event Action<bool> OnOnboardingModeChanged;

	public static bool InOnboardingMode
	{
		get
		{
			return inOnboardingFlow;
		}
		// Raises OnOnboardingModeChanged only on an actual change, so assigning the current value
		// is silent.
		private set
		{
			if (inOnboardingFlow != value)
			{
				inOnboardingFlow = value;
				if (OnOnboardingModeChanged != null)
				{
					OnOnboardingModeChanged(inOnboardingFlow);
				}
			}
		}
	}

	public static OnboardingSongs OnboardingSongs
	{
		get;
		private set;
	}

	public static void StartOnboardingOrWelcomeBackScreen()
	{
		// Users who finished onboarding for the current instrument see the welcome-back screen, in
		// its daily-lesson form when that A/B test is on. Everyone else gets the instrument picker
		// and a registration run.
		if (SingletonBehaviour<ProfileManager>.Instance.GetOnboardingCompletedForCurrentInstrument())
		{
			WelcomeBackScreen.Show(ABTestCenter.DailyLesson.IsEnabled ? WelcomeBackScreenType.DailyLesson : WelcomeBackScreenType.Standard, null);
		}
		else
		{
			OnboardingInstrumentMenuPage.Show();
			StartOnboarding(true);
		}
	}

	public static void StartOnboardingWithoutInstrumentSelection()
	{
		StartOnboarding(false);
	}

	private static void StartOnboarding(bool inOnboardingForRegistration)
	{
		OnboardingFlow.inOnboardingForRegistration = inOnboardingForRegistration;
		// A saved state is loaded only for a registration run with no state in memory. Every other
		// start, including a repeat registration run in the same session, begins from a fresh
		// OnboardingState.
		if (inOnboardingForRegistration && onboardingState == null)
		{
			onboardingState = OnboardingState.LoadState();
		}
		else
		{
			onboardingState = new OnboardingState();
		}
		AnalyticsOnboardingStep.Initialize(STEPS);
		ContinueOnboarding();
	}

	public static void ContinueOnboarding()
	{
		// Saving on each entry means LoadState can later restore the last reached step of a
		// registration run.
		if (inOnboardingForRegistration)
		{
			onboardingState.SaveState();
		}
		if (WeeklyFreeTrialMenuPage.ShouldBeShownAfterInstrumentSection())
		{
			WeeklyFreeTrialMenuPage.Show(ContinueOnboarding, null, false);
		}
		else if (WeeklyFreeTrialMenuPage.ShouldShowUpgradeInformation())
		{
			WeeklyFreeTrialMenuPage.ShowUpgradeInformation();
		}
		else if (onboardingState.SkillLevel == SkillLevel.Unknown)
		{
			// Only acoustic guitar and piano ask for a skill level; other instruments are recorded
			// as Newbie without a page.
			if (ProfileManager.CurrentInstrument == Instrument.AcousticGuitar || ProfileManager.CurrentInstrument == Instrument.Piano)
			{
				FrameScheduler.Run(delegate
				{
					OnboardingSkillsMenuPage.Show(SkillSelected);
				});
			}
			else
			{
				FrameScheduler.Run(delegate
				{
					SkillSelected(SkillLevel.Newbie);
				});
			}
		}
		else if (ProfileManager.CurrentInstrument != Instrument.Piano && onboardingState.TuningState == OnboardingState.TuningChoice.TuneNow)
		{
			SingletonBehaviour<TunerController>.Instance.ResetTuning();
			TuningTutorial.StartTutorial(onboardingState.SkillLevel);
		}
		else if (ProfileManager.CurrentInstrument != Instrument.Piano && onboardingState.TuningState == OnboardingState.TuningChoice.None)
		{
			AnalyticsOnboardingStep.Trigger(OnboardingStep.SkillBubblesComplete, null);
			TunerIntroMenuBase<TunerIntroMenuPage>.Show(TuningSelected);
		}
		else if (!onboardingState.OnboardingAdShown)
		{
			// Set before the ad is shown, so the ContinueOnboarding call from onHide moves past
			// this branch instead of offering the ad again.
			onboardingState.OnboardingAdShown = true;
			if (AdLessonController.Instance.adsManager.ShouldShowOnboardingAd())
			{
				Action onHide = delegate
				{
					if (ProfileManager.CurrentInstrument == Instrument.ElectricGuitar || ProfileManager.CurrentInstrument == Instrument.AcousticGuitar || ProfileManager.CurrentInstrument == Instrument.Ukulele)
					{
						OnboardingAnalytics.TrackAdShown();
					}
					ContinueOnboarding();
				};
				if (ABTestCenter.WeeklyPlan.IsEnabled)
				{
					WeeklyFreeTrialMenuPage.Show(onHide, AdLessonController.Instance.adsManager.GetOnboardingAd(), true);
				}
				else
				{
					FreeTrialMenuPage.Show(onHide, AdLessonController.Instance.adsManager.GetOnboardingAd(), true);
				}
			}
			else
			{
				ContinueOnboarding();
			}
		}
		else if (ProfileManager.CurrentInstrument == Instrument.Piano && onboardingState.SkillLevel != SkillLevel.Newbie && onboardingState.PianoNotation == OnboardingState.NotationChoice.None)
		{
			AnalyticsOnboardingStep.Trigger(OnboardingStep.SkillBubblesComplete, null);
			PianoNotationMenuPage.Show(NotationTypeSelected);
		}
		else if (!onboardingState.SkillTestPlayed)
		{
			Action playOfflineSongs = delegate
			{
				if (ProfileManager.CurrentInstrument == Instrument.ElectricGuitar || ProfileManager.CurrentInstrument == Instrument.AcousticGuitar || ProfileManager.CurrentInstrument == Instrument.Ukulele)
				{
					OnboardingAnalytics.TrackSkillTestPlayed();
				}
				ContinueOnboarding();
			};
			// With only fake demo lessons, the test is marked played and the flow advances at
			// once. Otherwise onboarding mode turns on and playOfflineSongs is handed to
			// OnboardingSongs.StartPlay.
			if (onboardingState.IsOnlyFakeDemoLessonsAvailable())
			{
				onboardingState.SkillTestPlayed = true;
				playOfflineSongs();
			}
			else
			{
				InOnboardingMode = true;
				OnboardingSongs = new OnboardingSongs();
				OnboardingSongs.StartPlay(onboardingState, playOfflineSongs);
			}
		}
		else
		{
			OnboardingCompletion.OnboardingSucceeded(onboardingState.AchievedLeadLevel, onboardingState.AchievedRhythmLevel);
			OnboardingAnalytics.TrackOnboardingCompleted(onboardingState.SkillLevel);
			OnboardingOpenEnded();
		}
	}

	private static void SkillSelected(SkillLevel skillLevel)
	{
		onboardingState.SkillLevel = skillLevel;
		// Unknown, which the skills page sends on back, is stored but halts the flow until another
		// call.
		if (skillLevel != SkillLevel.Unknown)
		{
			ContinueOnboarding();
		}
	}

	public static void TuningSelected(OnboardingState.TuningChoice tuningChoice)
	{
		onboardingState.TuningState = tuningChoice;
		// None is stored but does not advance the flow; any other choice continues.
		if (tuningChoice != OnboardingState.TuningChoice.None)
		{
			ContinueOnboarding();
		}
	}

	private static void NotationTypeSelected(OnboardingState.NotationChoice notation)
	{
		onboardingState.PianoNotation = notation;
		if (notation == OnboardingState.NotationChoice.StandardNotation)
		{
			OnboardingAnalytics.TrackPianoNotationSelector(true);
			AnalyticsOnboardingStep.Trigger(OnboardingStep.NotationSelected, null);
			// Standard maps to StandardColored; Privaren notation maps to Blocks.
			PrivarenApplication.SetPianoNotationType(PrivarenApplication.PianoNotationType.StandardColored, true, false);
		}
		else if (notation == OnboardingState.NotationChoice.PrivarenNotation)
		{
			OnboardingAnalytics.TrackPianoNotationSelector(false);
			AnalyticsOnboardingStep.Trigger(OnboardingStep.NotationSelected, null);
			PrivarenApplication.SetPianoNotationType(PrivarenApplication.PianoNotationType.Blocks, true, false);
		}
		if (notation != OnboardingState.NotationChoice.None)
		{
			ContinueOnboarding();
		}
	}

	private static void OnboardingOpenEnded()
	{
		OnboardingInstrumentMenuPage.Hide();
		OnboardingSkillsMenuPage.Hide();
		TunerIntroMenuBase<TunerIntroMenuPage>.Hide();
		PianoNotationMenuPage.Hide();
		InOnboardingMode = false;
		OnboardingState.ClearSavedState();
		// Registration runs hand off to the welcome-back screen with GoToGame as its callback.
		// Other runs send GoToNothing, fire leave events now, and hide the mission page if a level
		// was scored.
		if (inOnboardingForRegistration)
		{
			WelcomeBackScreen.Show(WelcomeBackScreenType.Standard, GoToGame);
		}
		else
		{
			PrivarenMenuManager.SendMenuNavigatorFSMEvent("GoToNothing");
			AnalyticsOnboardingStep.TriggerLeaveEvents(STEPS);
			if (onboardingState.UserDidScoreLevel)
			{
				MissionMenuPage.Hide();
			}
		}
	}

	private static void GoToGame()
	{
		// A scored level triggers EvaluationScreen and fires leave events in its callback. Without
		// a score the current syllabus's first level opens. With no syllabus, only an error is
		// logged.
		if (onboardingState.UserDidScoreLevel)
		{
			AnalyticsOnboardingStep.Trigger(OnboardingStep.EvaluationScreen, delegate
			{
				AnalyticsOnboardingStep.TriggerLeaveEvents(STEPS);
			});
		}
		else if (SyllabusState.CurrentSyllabus != null)
		{
			MissionMenuPage.Show(SyllabusState.CurrentSyllabus.FirstLevel());
			AnalyticsOnboardingStep.TriggerLeaveEvents(STEPS);
		}
		else
		{
			Debug.LogError("GoToGame(): invalid callback call. CurrentSyllabus is null");
		}
	}
}
