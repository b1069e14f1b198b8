/*
 * Chooses and shows the actions offered on the song-end screen once a mission song finishes.
 * DoMissionFeedback runs first and stores the menu and voice delay. It then settles on a
 * suggestion in this order: the lesson's no-feedback flag, then a gameplay notification error,
 * then HandleMissionFeedback's grading of score and timing. SetNextAction applies daily-lesson
 * overrides, plays the matching voice, sets the main button's text and decides whether a second
 * "continue" button appears. The static previousAction and skill-test counter persist across
 * song-end screens, so one screen's result shapes the next screen's suggestion.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Derives from SuggestionManager, whose enum supplies the negative TryAgain, TroubleshootAudio and
/// OpenTuner values reused below.
/// </summary>
public class SongEndSuggestionManager : SuggestionManager
{
    /// <summary>
    /// The counter is compared with this limit, so a value of 1 allows one skill-test suggestion
    /// for as long as the static counter lives.
    /// </summary>
    private const int MaximumTimeSuggestSkillTestPerSession = 1;
    
    /// <summary>
    /// Correct-note fractions that split results into poor, ok, good and higher bands in
    /// HandleMissionFeedback.
    /// </summary>
    private const float PoorlyPlayedSongThreshold = 0.35f;
    private const float OkPlayedSongThreshold = 0.75f;
    private const float GoodPlayedSongThreshold = 0.9f;
    /// <summary>
    /// Limits compared against the Perfect-timing inaccuracy value; being below them in the ok or
    /// good band leads to a Timing suggestion.
    /// </summary>
    private const float BadTimingForOkPlayed = 0.4f;
    private const float BadTimingForGoodPlayed = 0.3f;
    
    /// <summary>
    /// Static, so the count survives across instances and screens; it only grows, in SetNextAction.
    /// </summary>
    private static int takeSkilltestSuggestionCount;
    
    /// <summary>
    /// The first three members copy the base enum's values (-3, -2, -1), so a base value cast to
    /// this enum keeps its meaning. By C# rules TakeSkillTest follows as 0, and the rest count up
    /// from there.
    /// </summary>
    public enum SuggestedAction 
    {
        TryAgain = (int)SuggestionManager.SuggestedAction.TryAgain,
        TroubleshootAudio = (int)SuggestionManager.SuggestedAction.TroubleshootAudio,
        OpenTuner = (int)SuggestionManager.SuggestedAction.OpenTuner,
        TakeSkillTest,
        PlayInPracticeMode,
        NextPart,
        NextSong,
        FinishMission,
        AlmostPerfect,
        Timing,
        Continue,
        ContinueDailyLesson,
        SkipDailyLessonTask,
    }

    public GameObject NextActionButton;
    public Text NextActionText;
    public GameObject ContinueButton;
    public Text ContinueText;

    /// <summary>
    /// Static, so the last suggestion carries over to the next song-end screen; a repeated TryAgain
    /// then escalates to practice mode.
    /// </summary>
    private static SuggestedAction previousAction = SuggestedAction.Continue;
    private SuggestedAction nextAction = SuggestedAction.NextSong;
    private SuggestedAction continueAction = SuggestedAction.NextSong;
    
    /// <summary>
    /// Set by DoMissionFeedback before any grading, because HandleMissionFeedback writes the
    /// suggested skill test into it.
    /// </summary>
    public SongEndMenuPage SongEndMenuPage { get; private set; }

    /// <summary>
    /// Delay passed through to every voice line this manager plays, via the PlayVoice override.
    /// </summary>
    private float voiceoverWaitTime;

    private static bool HasSuggestedSkillTestTooManyTimes 
    {
        get
        {
            return takeSkilltestSuggestionCount >= MaximumTimeSuggestSkillTestPerSession;
        }
    }
    
    /// <summary>
    /// Entry point; menu and wait time must be stored first, since the voice and skill-test code
    /// paths read them.
    /// </summary>
    public void DoMissionFeedback(SongEndMenuPage menu, float voiceWaitTime) 
    {
        this.SongEndMenuPage = menu;
        this.voiceoverWaitTime = voiceWaitTime;

        if(AdLessonController.Instance.NoFeedbackToUser)
        {
            SetNextAction(SuggestedAction.Continue);
            return;
        }
        
        // A notification error takes priority over grading; its base value maps onto the
        // same-valued member of this enum.
        var notificationError = GetNotificationError();
        if (notificationError != null)
        {
            SetNextAction((SuggestedAction)notificationError);
            return;
        }
        
        SetNextAction(HandleMissionFeedback());
    }

    /// <summary>
    /// Returns a suggestion by score band. An example with 0.6 correct: it is not below 0.35, but
    /// it is below 0.75. If Perfect inaccuracy is 0.3, that is under 0.4, so the result is Timing;
    /// otherwise it is TryAgain.
    /// </summary>
    private SuggestedAction HandleMissionFeedback() 
    {
        // Reset before GetContinueButtonAction can run, so the previous screen's suggestion
        // doesn't steer its daily-lesson branch.
        nextAction = SuggestedAction.NextSong;
        var timingRecord = ScoringHandler.Instance.CurrentSongTimingRecord;
        var playedCorrectNotesPercentage = ScoringHandler.Instance.CurrentSongCorrectNotesPercentage();

        if(playedCorrectNotesPercentage < PoorlyPlayedSongThreshold || PlayerFailedInSong())
        {
            // Practice mode is considered only when the toggle is off or the song level is above
            // 0; otherwise a poor result always gives TryAgain.
            if (FeatureToggles.DontSuggestPracticeLevel0.IsDisabled || MainGameplayController.Instance.LoadedSongData.Level > 0)
            {
                // Three or fewer correct events, or a second poor result right after TryAgain,
                // escalates to practice mode.
                if (ScoringHandler.Instance.CurrentSongTotalCorrectlyPlayedEvents <= 3 || previousAction == SuggestedAction.TryAgain)
                {
                    return SuggestedAction.PlayInPracticeMode;
                }
            }

            return SuggestedAction.TryAgain;
        }
        
        if(playedCorrectNotesPercentage < OkPlayedSongThreshold)
        {
            if(timingRecord.GetInaccuracyPercentage(GradeBitTimings.Perfect) < BadTimingForOkPlayed)
            {
                return SuggestedAction.Timing;
            }
            
            return SuggestedAction.TryAgain;
        }
        
        if(playedCorrectNotesPercentage < GoodPlayedSongThreshold)
        {
            if(timingRecord.GetInaccuracyPercentage(GradeBitTimings.Perfect) < BadTimingForGoodPlayed)
            {
                return SuggestedAction.Timing;
            }
            
            PlayVoice(Voiceovers.Voice.SES_WellDone);
            return GetContinueButtonAction();
        }

        // Computed before the branch because both the all-perfect path and the low-level path
        // below can offer this mission.
        var mission = SuggestNextSkillTestMission();
        if (PlayedAllPartsPerfectly())
        {
            var playedOnlyOnePartOfMultipartSong = PlayedOnlyOneSongPart();
            // An all-perfect player is offered a skill test only when the song is not below their
            // level, a mission exists, more than a single part of a multipart song was played, and
            // the per-session limit is not used up.
            if (!UserLevelHigherThanSongLevel() && mission != null && !playedOnlyOnePartOfMultipartSong && !HasSuggestedSkillTestTooManyTimes)
            { 
                SongEndMenuPage.SuggestedSkillTest = mission;
                return SuggestedAction.TakeSkillTest;
            }

            PlayVoice(Voiceovers.Voice.SES_Perfect);
            return GetContinueButtonAction();
        }
        // Without all-perfect parts, songs below level 3 can still lead to a skill test.
        if (MainGameplayController.Instance.LoadedSongData.Level < 3 && mission != null && !HasSuggestedSkillTestTooManyTimes)
        {
            SongEndMenuPage.SuggestedSkillTest = mission;
            return SuggestedAction.TakeSkillTest;
        }
        // Scores above 97.5% that were not all perfect are nudged to replay for a perfect run.
        if(playedCorrectNotesPercentage > 0.975f)
        {
            return SuggestedAction.AlmostPerfect;
        }
        
        PlayVoice(Voiceovers.Voice.SES_WellDone);
        return GetContinueButtonAction();
    }

    /// <summary>
    /// Returns a mission only when at least one part was perfect, a current mission exists, and it
    /// has a next skill test in the same category whose CompletionRate is negative; any other case
    /// returns null.
    /// </summary>
    public Mission SuggestNextSkillTestMission() 
    {
        if (ScoringHandler.Instance.HowManyPerfectPartsInCurrentlyPlayedSong() == 0)
        {
            return null;
        }
        
        var mission = MissionManager.CurrentMission;
        if(mission == null)
        {
            return null;
        }
        
        var nextMission = mission.FindNextSkillTest(mission.Category);
        if(nextMission == null)
        {
            return null;
        }
        
        if (nextMission.CompletionRate >= 0f)
        {
            return null;
        }
        
        return nextMission;
    }

    /// <summary>
    /// Compares the count of perfect parts with the number of played-part records; with no records
    /// and no perfect parts, both are 0 and this returns true.
    /// </summary>
    private bool PlayedAllPartsPerfectly()
    {
        var perfectParts = ScoringHandler.Instance.HowManyPerfectPartsInCurrentlyPlayedSong();
        var playedParts = ScoringHandler.Instance.CurrentSongRecords.Count;
        bool playedAllPartsPerfectly = perfectParts == playedParts;
        return playedAllPartsPerfectly;
    }

    /// <summary>
    /// True when the song was stopped for failing or any played part scored zero stars; with no
    /// records, only the stop flag counts.
    /// </summary>
    private bool PlayerFailedInSong()
    {
        bool failedDueToLowNotesPercentage = ScoringHandler.Instance.SongStoppedDueToUserFailing;

        var songRecords = ScoringHandler.Instance.CurrentSongRecords;
        bool gotZeroStars = false;
        for (var i = 0; i < songRecords.Count; i++)
        {
            gotZeroStars |= songRecords[i].StarCount == 0;
        }

        bool playerFailedInSong = failedDueToLowNotesPercentage || gotZeroStars;
        return playerFailedInSong;
    }

    /// <summary>
    /// Floors the profile level before comparing, e.g. 3.7 gives 3, not above song level 3, so
    /// false; 4.2 gives 4, so true. With no profile, it is false.
    /// </summary>
    private bool UserLevelHigherThanSongLevel()
    {
        bool userLevelHigherThanSongUpperLimit = false;
        var profile = ProfileManager.Instance.Current;
        if (profile != null)
        {
            var profileLevelLowerLimit = (int)Mathf.Floor(profile.MasterLevel);
            var songUpperLimit = MainGameplayController.Instance.LoadedSongData.Level;
            if (profileLevelLowerLimit > songUpperLimit)
            {
                userLevelHigherThanSongUpperLimit = true;
            }
        }

        return userLevelHigherThanSongUpperLimit;
    }

    /// <summary>
    /// Runs every side effect of a final choice; the override must come before counting, voice and
    /// text so that they all reflect the replaced action.
    /// </summary>
    private void SetNextAction(SuggestedAction suggestedAction)
    {
        if(DailyLesson.CurrentStageCompleted)
        {
            suggestedAction = SuggestedAction.ContinueDailyLesson;
        }
        else if(DailyLesson.IsStageRunning)
        {
            // During a running lesson stage, only these three suggestions are replaced; retry-type
            // suggestions pass through.
            switch(suggestedAction)
            {
                case SuggestedAction.TakeSkillTest:
                case SuggestedAction.FinishMission:
                case SuggestedAction.Timing:
                    suggestedAction = SuggestedAction.ContinueDailyLesson;
                    break;
            }
        }
        
        nextAction = suggestedAction;
        if (nextAction == SuggestedAction.TakeSkillTest)
        {
            // Counted only after overrides, so a skill test replaced by ContinueDailyLesson
            // doesn't use up the session limit.
            takeSkilltestSuggestionCount++;
        }
        
        var actionVoice = GetActionVoice(nextAction);
        if(actionVoice != null)
        {
            PlayVoice((Voiceovers.Voice)actionVoice);
        }
        
        NextActionText.text = GetActionText(nextAction);

        // Needs nextAction already assigned, because ShouldShowContinue reads it.
        var showContinue = ShouldShowContinue();
        ContinueButton.gameObject.SetActive(showContinue);
        if (showContinue) 
        {
            continueAction = GetContinueButtonAction();
            ContinueText.text = GetActionText(continueAction);
        }
        
        // Stored last, after any override, so the next screen sees what was actually offered.
        previousAction = nextAction;
    }

    /// <summary>
    /// Shows the second button when the player did not fail and the main action is a suggestion
    /// rather than a way forward. An example is Timing or TakeSkillTest. It also shows the button
    /// when the player failed inside a skippable lesson stage.
    /// </summary>
    private bool ShouldShowContinue() 
    {
        if(DailyLesson.CurrentStageCompleted) 
        {
            return false;
        }

        bool playerFailed = PlayerFailedInSong();
        if (!playerFailed && nextAction != SuggestedAction.Continue
            && nextAction != SuggestedAction.NextPart && nextAction != SuggestedAction.NextSong 
            && nextAction != SuggestedAction.FinishMission && nextAction != SuggestedAction.ContinueDailyLesson)
        {
            return true;
        }
        if(playerFailed && DailyLesson.IsStageRunning && DailyLesson.CurrentStage.CanUserSkip.Value)
        {
            return true;
        }
        return false;
    }

    private string GetActionText(SuggestedAction suggestedAction) 
    {
        switch(suggestedAction) 
        {
            case SuggestedAction.TryAgain:
                return "Try again";
            case SuggestedAction.PlayInPracticeMode:
                return "Play in practice mode";
            case SuggestedAction.AlmostPerfect:
                return "Perfect it";
            case SuggestedAction.Timing:
                return "Check timing";
            case SuggestedAction.TroubleshootAudio:
                return "Troubleshooting";
            case SuggestedAction.OpenTuner:
                return "Check tuning";
            case SuggestedAction.TakeSkillTest:
                return "Take a skill test";
            case SuggestedAction.NextPart:
                return "Next part";
            case SuggestedAction.NextSong:
                return "Next song";
            case SuggestedAction.FinishMission:
                return "Finish mission";
            case SuggestedAction.ContinueDailyLesson:
                return "Continue lesson";
            case SuggestedAction.SkipDailyLessonTask:
                return "Skip song";
            default:
                return "Continue";
        }
    }

    /// <summary>
    /// Returns null for actions that carry no spoken line, so the caller plays nothing for them.
    /// </summary>
    private Voiceovers.Voice? GetActionVoice(SuggestedAction suggestedAction) 
    {
        switch (suggestedAction) 
        {
            case SuggestedAction.TryAgain:
                // Unity's integer Range excludes the maximum, giving 0, 1 or 2, so SES_DoBetter
                // plays one time in three.
                var random = UnityEngine.Random.Range(0, 3);
                if (random == 0)
                {
                    return Voiceovers.Voice.SES_DoBetter;
                }
                return Voiceovers.Voice.SES_TryAgain;
            case SuggestedAction.PlayInPracticeMode:
                return Voiceovers.Voice.SES_PlayParticeMode;
            case SuggestedAction.TakeSkillTest:
                return Voiceovers.Voice.SES_TooEasy;
            case SuggestedAction.AlmostPerfect:
                return Voiceovers.Voice.SES_AlmostPerfect;
            case SuggestedAction.Timing:
                return Voiceovers.Voice.SES_Timing;
            default:
                return null;
        }
    }

    //"Continue" button is basically next part/song or finish mission
    private SuggestedAction GetContinueButtonAction() 
    {
        // Only a single-part load can advance to a next part. For example, with part ids {1} and 3
        // parts, 2 < 3 gives NextPart; with ids {2}, it falls through.
        if (MainGameplayController.Instance.LoadedPartIds.Length == 1)
        {
            int nextPart = MainGameplayController.Instance.LoadedPartIds[0] + 1;
            int partCount = MainGameplayController.Instance.LoadedSongData.AuxData.PartCount;
            if(nextPart < partCount)
            {
                return SuggestedAction.NextPart;
            }
        }
        
        if(DailyLesson.IsStageRunning)
        {
            // When reached from HandleMissionFeedback, nextAction has been reset there, so the
            // previous screen's suggestion does not choose the skip option.
            if(nextAction == SuggestedAction.PlayInPracticeMode || nextAction == SuggestedAction.TryAgain)
            {
                // In development mode, a failing lesson task still offers ContinueDailyLesson
                // instead of the skip option.
                if (!PrivarenSettings.DevelopmentMode)
                {
                    return SuggestedAction.SkipDailyLessonTask;
                }
            }

            return SuggestedAction.ContinueDailyLesson;
        }

        Mission mission = MissionManager.CurrentMission;
        Task task = MissionManager.CurrentTask;
        if (mission == null || task == null)
        {
            return SuggestedAction.Continue;
        }

        // Any task before the mission's last one leads to the next song; the last task finishes
        // the mission.
        int taskIndex = mission.IndexOfTask(task);
        if (taskIndex < mission.Tasks.Count - 1)
        {
            return SuggestedAction.NextSong;
        }

        return SuggestedAction.FinishMission;
    }

    /// <summary>
    /// Returns 0 when no song data is loaded, which makes PlayedOnlyOneSongPart false.
    /// </summary>
    private int CountPartsInWholeSong() 
    {
        int allSongPartsInSong = 0;
        var currentSongData = MainGameplayController.Instance.LoadedSongData;
        if(currentSongData != null)
        {
            allSongPartsInSong = currentSongData.AuxData.PartCount;
        }
        return allSongPartsInSong;
    }

    /// <summary>
    /// True only for exactly one played record in a song that has more than one part.
    /// </summary>
    private bool PlayedOnlyOneSongPart() 
    {
        bool playedOnlyOneSongPart = false;
        var partsInWholeSong = CountPartsInWholeSong();
        var records = ScoringHandler.Instance.CurrentSongRecords;
        int playedParts = records.Count;
        if (playedParts == 1 && partsInWholeSong > 1)
        {
            playedOnlyOneSongPart = true;
        }
        return playedOnlyOneSongPart;
    }
    
    /// <summary>
    /// Both click handlers delegate to the song-end page, passing the action stored by the last
    /// SetNextAction.
    /// </summary>
    public void NextActionClicked()
    {
        MenuPage<SongEndMenuPage>.Instance.TryExecuteSuggestedAction(nextAction);
    }
    
    public void ContinueClicked()
    {
        MenuPage<SongEndMenuPage>.Instance.TryExecuteSuggestedAction(continueAction);
    }

    protected override void PlayVoice(Voiceovers.Voice VoiceEnum)
    {
        PlayVoice(VoiceEnum, voiceoverWaitTime);
    }
}
