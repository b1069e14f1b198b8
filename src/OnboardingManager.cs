/*
 * Static flow controller that walks a user through onboarding. Play and QuickStart seed a shared
 * OnboardingState. GoToNextStep then checks that state in a fixed order and opens the first screen
 * whose answer is still missing. Each screen's callback writes its answer into the state and calls
 * GoToNextStep again. Once no check matches, the levels and genre are applied and FinishOnboarding
 * hides the pages and clears the saved state. On the Play path the state is saved before each
 * step.
 */
using System;
using UnityEngine;
using Zenject;
using UniRx;

public static class OnboardingManager
{
    // Constant.

    private static readonly VoiceoverType[] SampledEvents = { VoiceoverType.ExperienceLevel,
                                                               VoiceoverType.NewbieConfirmation,
                                                               VoiceoverType.SkillBubblesComplete,
                                                               VoiceoverType.NewbieConfirmation,
                                                               VoiceoverType.NewbieRightString,
                                                               VoiceoverType.NewbieTuneComplete,
                                                               VoiceoverType.TuningSkipped,
                                                               VoiceoverType.EvaluationScreen,
                                                               VoiceoverType.HomeView};

    private static bool m_InOnboardingMode;
    /// <summary>
    /// True only on the Play path. It turns on per-step saving and sends the finish to the
    /// welcome-back screen.
    /// </summary>
    private static bool m_FollowUpWithPretest;
    /// <summary>
    /// The answers gathered so far. It is still held after finishing, because GoToGame reads it.
    /// </summary>
    private static OnboardingState m_PretestResults;

    #region Properties.

    public static bool InOnboardingMode
    {
        get { return m_InOnboardingMode; }
        // The event fires only on a real change, so setting the same value twice raises it once.
        private set
        {
            if (m_InOnboardingMode != value)
            {
                m_InOnboardingMode = value;

                if (OnOnboardingModeChanged != null)
                {
                    OnOnboardingModeChanged(m_InOnboardingMode);
                }
            }
        }
    }
    /// <summary>
    /// Other instruments never see the skill screen; their level is set to Newbie instead.
    /// </summary>
    public static bool SkillTestSongsSupported
    {
        get { return ProfileManager.CurrentInstrument == Instrument.Guitar || ProfileManager.CurrentInstrument == Instrument.Piano; }
    }
    public static OnboardingSkillTest OnboardingSongs { get; private set; }
    /// <summary>
    /// Reset by each BeginOnboarding and set only when an onboarding ad page is opened.
    /// </summary>
    public static bool OnboardingAdShownInSession { get; private set; }

    public static event Action<bool> OnOnboardingModeChanged;

    #endregion

    #region Play.

    public static void Play()
    {
        // Users who already finished onboarding for this instrument get the welcome-back screen
        // with no callback. Everyone else starts the Play path.
        if (SingletonBehaviour<ProfileManager>.Instance.GetOnboardingCompletedForCurrentInstrument())
        {
            WelcomeBackScreen.Show(null);
        }
        else
        {
            OnboardingInstrumentMenuPage.Show();
            BeginOnboarding(true);
        }
    }

    #endregion

    #region Quickstart.

    /// <summary>
    /// A known skill level skips the skill step. For example, QuickStart(SkillLevel.Newbie) goes
    /// straight on to song or tuning choices.
    /// </summary>
    public static void QuickStart(SkillLevel skillLevel = SkillLevel.Unknown)
    {
        BeginOnboarding(false, skillLevel);
    }

    #endregion

    public static Type GetStartingMenuPageType()
    {
        return typeof(SyllabusMenuPage);
    }

    private static void BeginOnboarding(bool followUpWithPretest, SkillLevel skillLevel = SkillLevel.Unknown)
    {
        m_FollowUpWithPretest = followUpWithPretest;

        // Saved state is loaded only when the Play path starts with nothing in memory. Every other
        // start, including a second Play start in one session, builds a fresh state.
        if (m_FollowUpWithPretest && m_PretestResults == null)
        {
            m_PretestResults = OnboardingState.LoadState();
        }
        else
        {
            m_PretestResults = new OnboardingState();
            m_PretestResults.SkillLevel = skillLevel;
            m_PretestResults.Genre = Genre.None;
        }

        // Subscribing with no handlers starts the load without waiting for it, and the first step
        // opens at once.
        VoiceOverPlayer.Load(SampledEvents).Subscribe();

        OnboardingAdShownInSession = false;

        GoToNextStep();
    }

    public static void GoToNextStep()
    {
        if (m_FollowUpWithPretest)
        {
            // Saving before choosing the step means the answer from the previous screen is stored
            // even if the app stops on the next one.
            m_PretestResults.SaveState();
        }

        // The paywall checks come first, so they are re-evaluated on every step. The paywall
        // reopens the flow through its GoToNextStep callback.
        if (WeeklyFreeTrialMenuPage.ShouldBeShownAfterInstrumentSection())
        {
            WeeklyFreeTrialMenuPage.Show(GoToNextStep, null, false, null, null, "OnboardingHardPaywall");
        }
        else if (WeeklyFreeTrialMenuPage.ShouldShowUpgradeInformation())
        {
            // No callback is passed here, so this call does not lead back into GoToNextStep.
            WeeklyFreeTrialMenuPage.ShowUpgradeInformation();
        }
        else if (m_PretestResults.SkillLevel == SkillLevel.Unknown)
        {
            // Both branches pass through SkillTestGate first. Unsupported instruments skip the
            // page and take Newbie directly.
            if (SkillTestSongsSupported)
            {
                SkillTestGate.Check(() =>
                {
                    ShowSkillLevelSelectionPage();
                });
            }
            else
            {
                SkillTestGate.Check(() =>
                {
                    OnSkillLevelSelected(SkillLevel.Newbie);
                });
            }
        }
        // Show Song Select
        else if (SongDataManager.IsLicensedSongFeatureAvailable() && m_PretestResults.Genre == Genre.None)
        {
            // OnSongSelected advances only on a real genre, so choosing nothing leaves the flow on
            // this page.
            OnboardingSongMenuPage.Show(OnSongSelected);
        }
        else if (ProfileManager.CurrentInstrument != Instrument.Voice && ProfileManager.CurrentInstrument != Instrument.Piano && m_PretestResults.TuningState == TunerSettingsHandler.TunerSettingsPref.Unknown)
        {
            VoiceOverPlayer.Play(m_PretestResults.SkillLevel == SkillLevel.Newbie ? VoiceoverType.NewbieTunerIntro : VoiceoverType.TunerIntro, null, null);

            TunerIntroMenuBase<TunerIntroMenuPage>.Show(OnTuningChoiceMade);
        }
        else if (ProfileManager.CurrentInstrument != Instrument.Voice && ProfileManager.CurrentInstrument != Instrument.Piano && m_PretestResults.TuningState == TunerSettingsHandler.TunerSettingsPref.TuneNow)
        {
            // TuneNow resets the tuner and loads the tuning song. If that load fails, the intro
            // reopens so the user can choose again.
            SingletonBehaviour<TunerController>.Instance.ResetTuning();

            TuningSongLoader.Load(true).Subscribe(StartTuningTutorial, CatchStartTuningException);
        }
        else if (ProfileManager.CurrentInstrument == Instrument.Piano && m_PretestResults.UserPianoType == PianoType.Unknown)
        {
            WhatIsYourPianoSetupScreen.Show(OnUserPianoTypeDecided);
        }
        // Show Piano Notation Screen.
        else if (ProfileManager.CurrentInstrument == Instrument.Piano && m_PretestResults.SkillLevel != SkillLevel.Newbie && m_PretestResults.PianoNotation == OnboardingState.PianoNotations.Unknown)
        {
            VoiceOverPlayer.Play(VoiceoverType.SkillBubblesComplete, null, null);
            PianoNotationMenuPage.Show(OnPianoNotationDecided);
        }
        else if (!m_PretestResults.OnboardingAdShown)
        {
            // The flag is set before the ad check, so the ad is offered at most once per state.
            // When no ad is due, the flow recurses and the next call saves the flag.
            m_PretestResults.OnboardingAdShown = true;

            if (AdLessonController.Instance.adsManager.ShouldShowOnboardingAd())
            {
                OnboardingAdShownInSession = true;

                if (FeatureToggles.WeeklyPlan.IsEnabled)
                {
                    WeeklyFreeTrialMenuPage.Show(GoToNextStep, AdLessonController.Instance.adsManager.GetOnboardingAd(), true, null, null, "OnboardingAd");
                }
                else
                {
                    FreeTrialMenuPage.Show(GoToNextStep, AdLessonController.Instance.adsManager.GetOnboardingAd(), true, null, null, "OnboardingAd");
                }
            }
            else
            {
                GoToNextStep();
            }
        }
        else if (!m_PretestResults.SkillTestPlayed)
        {
            // Users without an instrument are marked as played and skip the test. Others enter
            // onboarding mode and run the skill test, which calls GoToNextStep when it ends.
            if (m_PretestResults.IsNoInstrumentUser())
            {
                m_PretestResults.SkillTestPlayed = true;
                GoToNextStep();
            }
            else
            {
                InOnboardingMode = true;
                OnboardingSongs = new OnboardingSkillTest();
                OnboardingSongs.Begin(m_PretestResults, GoToNextStep);
            }
        }
        else
        {
            // Reached only when every earlier check is satisfied. The skill-test results set the
            // lead and rhythm levels before the genre preference is stored.
            ProfileLevelProgressManager.SkipToLevel(m_PretestResults.AchievedLeadLevel, m_PretestResults.AchievedRhythmLevel);
            GenrePreferences.Genre = m_PretestResults.Genre;
            OnboardingAnalytics.TrackOnboardingCompleted(m_PretestResults.SkillLevel);

            FinishOnboarding();
        }
    }



    public static bool SkipCustomOnboardingTutorials()
    {
        // True only while the skill test runs (InOnboardingMode), on guitar, with dynamic
        // onboarding switched on.
        return (bool)VariableDeclarations.Activation.DynamicOnboarding && (ProfileManager.CurrentInstrument == Instrument.Guitar) && InOnboardingMode;
    }

    private static void OnSkillLevelSelected(SkillLevel skillLevel)
    {
        m_PretestResults.SkillLevel = skillLevel;

        // Voice users are treated as already tuned, so no tuning question is recorded as
        // unanswered for them.
        if (ProfileManager.CurrentInstrument == Instrument.Voice && m_PretestResults.TuningState == TunerSettingsHandler.TunerSettingsPref.Unknown)
        {
            m_PretestResults.TuningState = TunerSettingsHandler.TunerSettingsPref.Tuned;
        }

        // Back on the skill page reports Unknown. That answer is stored but does not advance the
        // flow.
        if (skillLevel != SkillLevel.Unknown)
        {
            GoToNextStep();
        }
    }

    private static void OnSongSelected(Genre? genre)
    {
        // A null genre becomes None, which keeps the flow on the song page.
        m_PretestResults.Genre = genre.HasValue ? genre.Value : Genre.None;

        if (m_PretestResults.Genre != Genre.None)
        {
            GoToNextStep();
        }
    }

    public static void OnTuningChoiceMade(TunerSettingsHandler.TunerSettingsPref tuning)
    {
        m_PretestResults.TuningState = tuning;

        // Unknown, for example from backing out, stores nothing useful and waits on the current
        // screen.
        if (tuning == TunerSettingsHandler.TunerSettingsPref.Unknown)
        {
            return;
        }

        // For example, a Newbie answering Tuned sees the tuning success page first; that page then
        // continues the flow.
        if (m_PretestResults.TuningState == TunerSettingsHandler.TunerSettingsPref.Tuned && m_PretestResults.SkillLevel == SkillLevel.Newbie)
        {
            TuningSuccessMenuPage.Show(GoToNextStep);
        }
        else
        {
            GoToNextStep();
        }
    }

    public static void OnTuningSkipped(bool success)
    {
        // Any call marks tuning as done and advances, whatever the success value is.
        m_PretestResults.TuningState = TunerSettingsHandler.TunerSettingsPref.Tuned;
        GoToNextStep();
    }

    private static void OnUserPianoTypeDecided(PianoType decidedType)
    {
        m_PretestResults.UserPianoType = decidedType;

        if (decidedType == PianoType.Unknown)
        {
            return;
        }

        // Without an instrument, standard notation is preset, so the notation step is skipped.
        if (decidedType == PianoType.NoInstrument)
        {
            m_PretestResults.PianoNotation = OnboardingState.PianoNotations.StandardNotation;
        }

        GoToNextStep();
    }

    private static void OnPianoNotationDecided(OnboardingState.PianoNotations decidedNotation)
    {
        m_PretestResults.PianoNotation = decidedNotation;

        // Standard maps to the StandardColored display and the other choice to Blocks. Both track
        // the choice and play the confirmation voiceover.
        if (decidedNotation == OnboardingState.PianoNotations.StandardNotation)
        {
            OnboardingAnalytics.TrackPianoNotationSelector(true);
            VoiceOverPlayer.Play(VoiceoverType.NotationSelected, null, null);
            NotationManager.SetPianoNotation(NotationManager.PianoNotation.StandardColored, true, false);
        }
        else if (decidedNotation == OnboardingState.PianoNotations.PrivarenNotation)
        {
            OnboardingAnalytics.TrackPianoNotationSelector(false);
            VoiceOverPlayer.Play(VoiceoverType.NotationSelected, null, null);
            NotationManager.SetPianoNotation(NotationManager.PianoNotation.Blocks, true, false);
        }

        if (decidedNotation != OnboardingState.PianoNotations.Unknown)
        {
            GoToNextStep();
        }
    }

    private static void FinishOnboarding()
    {
        // Every onboarding page is hidden, because the flow may end while any of them is still
        // open.
        OnboardingInstrumentMenuPage.Hide();
        OnboardingSongMenuPage.Hide();
        OnboardingSkillsMenuPage.Hide();
        TunerIntroMenuBase<TunerIntroMenuPage>.Hide();
        WhatIsYourPianoSetupScreen.Hide();
        PianoNotationMenuPage.Hide();

        InOnboardingMode = false;

        // The persisted state is cleared, but m_PretestResults stays in memory for GoToGame.
        OnboardingState.ClearState();

        // The Play path moves on through the welcome-back screen. Quick start unloads the
        // voiceovers at once and, if a level was scored, hides the mission page.
        if (m_FollowUpWithPretest)
        {
            WelcomeBackScreen.Show(GoToGame);
        }
        else
        {
            VoiceOverPlayer.Unload(SampledEvents);

            if (m_PretestResults.UserDidScoreLevel)
            {
                MissionMenuPage.Hide();
            }
        }
    }

    private static void ShowSkillLevelSelectionPage()
    {
        OnboardingSkillsMenuPage.Show(OnSkillLevelSelected);
    }

    private static void OnSkillSelectionSkip()
    {
        OnSkillLevelSelected(SkillLevel.Newbie);
    }

    private static void StartTuningTutorial(Unit T)
    {
        TuningTutorial.StartTutorial(m_PretestResults.SkillLevel);
    }

    /// <summary>
    /// The exception is dropped. Reopening the intro lets the user pick a tuning option again.
    /// </summary>
    private static void CatchStartTuningException(Exception exception)
    {
        TunerIntroMenuBase<TunerIntroMenuPage>.Show(OnTuningChoiceMade);
    }

    private static void GoToGame()
    {
        TopMenuPage<SyllabusMenuPage>.Show();

        if (m_PretestResults.UserDidScoreLevel)
        {
            // Scored users hear the home-view voiceover, and its completion callback unloads the
            // voiceovers.
            VoiceOverPlayer.Play(VoiceoverType.HomeView, WrapupPlayerRank, null);
        }
        else
        {
            if (Syllabi.CurrentSyllabus != null)
            {
                // For example, with LicensedSongs on, a Newbie skill level and Tuned as the tuning
                // state, this is true. A NoInstrument tuning state makes it false.
                bool forceToSongSelectionAfterSkillSelection = (bool)VariableDeclarations.Retention.LicensedSongs && m_PretestResults.SkillLevel == SkillLevel.Newbie && m_PretestResults.TuningState != TunerSettingsHandler.TunerSettingsPref.NoInstrument;

                GuidedMissionMenuPage.Show(Syllabi.CurrentSyllabus.StartUpMission, forceToSongSelectionAfterSkillSelection);
                VoiceOverPlayer.Unload(SampledEvents);
            }
            else
            {
                // In this branch the voiceovers stay loaded.
                Debug.LogError("GoToGame(): invalid callback call. CurrentSyllabus is null");
            }
        }

    }

    private static void WrapupPlayerRank()
    {
        VoiceOverPlayer.Unload(SampledEvents);
    }
}
