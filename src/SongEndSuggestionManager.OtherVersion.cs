/*
 * Picks the suggested action shown when a song ends and wires it to two buttons. DoMissionFeedback
 * stores the page and voice-over delay, then takes a suggestion from an audio notification error
 * if there is one, otherwise from HandleMissionFeedback, which grades the song by correct-note
 * ratio, Perfect timing share, part records and skill-test availability. SetNextAction then
 * applies daily-lesson overrides, plays the suggestion's voice-over, sets the main button text and
 * decides whether a second Continue button appears with its own action. Static fields carry the
 * previous suggestion and the skill-test count across song ends, and the two click handlers pass
 * the stored actions to the song-end page.
 */
using UnityEngine;
using UnityEngine.UI;

public class SongEndSuggestionManager : SuggestionManager
{
    /// <summary>
    /// The main button's action; HandleMissionFeedback resets it to NextSong and SetNextAction
    /// overwrites it with the final choice, which GetContinueButtonAction and ShouldShowContinue
    /// then read.
    /// </summary>
    private SongEndSuggestion nextAction = SongEndSuggestion.NextSong;
    /// <summary>
    /// Action for the optional second button, updated only when SetNextAction decides to show it;
    /// otherwise the last value stays.
    /// </summary>
    private SongEndSuggestion continueAction = SongEndSuggestion.NextSong;

    /// <summary>
    /// Delay handed to every voice-over this class plays, set by DoMissionFeedback before any voice
    /// is queued.
    /// </summary>
    private float voiceoverWaitTime;

    private const int MaximumTimeSuggestSkillTestPerSession = 1;
    /// <summary>
    /// Static, so the count survives across song ends for as long as the class is loaded; with a
    /// maximum of 1, the first TakeSkillTest suggestion blocks any further ones.
    /// </summary>
    private static int takeSkilltestSuggestionCount;
    private static bool HasSuggestedSkillTestTooManyTimes
    {
        get
        {
            return takeSkilltestSuggestionCount >= MaximumTimeSuggestSkillTestPerSession;
        }
    }

    /// <summary>
    /// Correct-note ratio bands: below 0.35 is poor, below 0.75 ok, below 0.9 good, otherwise high.
    /// The two BadTiming values are the minimum share of Perfect timings expected in the ok and
    /// good bands; under them the suggestion is Timing.
    /// </summary>
    private const float PoorlyPlayedSongThreshold = 0.35f;
    private const float OkPlayedSongThreshold = 0.75f;
    private const float GoodPlayedSongThreshold = 0.9f;
    private const float BadTimingForOkPlayed = 0.4f;
    private const float BadTimingForGoodPlayed = 0.3f;

    public Text NextActionText;

    public GameObject ContinueButton;
    public Text ContinueText;

    /// <summary>
    /// Static so it remembers the suggestion from the previous song end; a poor result right after
    /// a TryAgain escalates to practice mode.
    /// </summary>
    private static SongEndSuggestion previousAction = SongEndSuggestion.Continue;

    public SongEndMenuPage SongEndMenuPage { get; private set; }

    /// <summary>
    /// Must run before anything plays a voice, since the PlayVoice override reads the wait time
    /// stored here.
    /// </summary>
    public void DoMissionFeedback(SongEndMenuPage songEndMenuPage, float voiceoverWaitTime)
    {
        this.SongEndMenuPage = songEndMenuPage;
        this.voiceoverWaitTime = voiceoverWaitTime;

        // With feedback turned off no grading is done, but Continue still goes through
        // SetNextAction so the daily-lesson overrides and button setup apply.
        if (GlobalSettings.Instance.NoFeedbackToUser)
        {
            SetNextAction(SongEndSuggestion.Continue);
            return;
        }

        var notificationError = GetNotificationError();
        if (notificationError.HasValue)
        {
            // The cast works because LoginSuggestion's values -3, -2 and -1 match TryAgain,
            // TroubleshootAudio and OpenTuner in SongEndSuggestion; an audio problem takes
            // priority over the score.
            SetNextAction((SongEndSuggestion)notificationError.Value);
        }
        else
        {
            SetNextAction(HandleMissionFeedback());
        }
    }

    /// <summary>
    /// Returns a suggestion and may play a praise voice directly; the suggestion's own voice is
    /// added later by SetNextAction, and the praise paths return forward actions that have no voice
    /// of their own, so only one line is spoken.
    /// </summary>
    private SongEndSuggestion HandleMissionFeedback()
    {
        // Reset so GetContinueButtonAction below does not see an earlier TryAgain or
        // PlayInPracticeMode and offer SkipDailyLessonTask.
        nextAction = SongEndSuggestion.NextSong;
        var timingValue = ScoringHandler.Instance.CurrentSongTimingRecord;

        // Get the current song's correct notes ratio
        var ratio = ScoringHandler.Instance.CurrentSongCorrectNotesPercentage();

        // Poor result: three or fewer correct events, or a repeat right after a TryAgain, sends
        // the player to practice mode instead of another retry.
        if (ratio < PoorlyPlayedSongThreshold || PlayerFailedInSong())
        {
            if(ScoringHandler.Instance.CurrentSongTotalCorrectlyPlayedEvents <= 3 || previousAction == SongEndSuggestion.TryAgain)
            {
                return SongEndSuggestion.PlayInPracticeMode;
            }
            else
            {
                return SongEndSuggestion.TryAgain;
            }
        }
        // Example: ratio 0.6 with a Perfect share of 0.3 is below 0.4 and gives Timing; with a
        // share of 0.5 it gives TryAgain.
        if (ratio < OkPlayedSongThreshold)
        {
            if (timingValue.Get(Timing.TimingType.Perfect) < BadTimingForOkPlayed)
            {
                return SongEndSuggestion.Timing;
            }

            return SongEndSuggestion.TryAgain;
        }
        // Example: ratio 0.85 with a Perfect share of 0.35 passes the 0.3 bar, so the player hears
        // praise and gets the normal forward action.
        if (ratio < GoodPlayedSongThreshold) // A little bit behind an 'Almost perfect'.
        {
            if (timingValue.Get(Timing.TimingType.Perfect) < BadTimingForGoodPlayed)
            {
                return SongEndSuggestion.Timing;
            }

            PlayVoice(SoundBank.VoiceOverID.SES_WellDone);
            return GetContinueButtonAction();
        }


        // From here on the ratio is at least 0.9.
        var skilltest = SuggestNextSkillTestMission();
        // With no part records both counts are zero and this still counts as perfect;
        // SuggestNextSkillTestMission returns null in that case, so no skill test follows.
        if (PlayedAllPartsPerfectly())
        {
            bool onlyPlayedOnePartOfTheSong = PlayedOnlyOneSongPart();
            // A skill test is offered only if the player is not already above the song's level,
            // did not play just one part of a multi-part song, and the single skill-test
            // suggestion is unused.
            if (!UserLevelHigherThanSongLevel() && skilltest != null && !onlyPlayedOnePartOfTheSong && !HasSuggestedSkillTestTooManyTimes)
            {
                SongEndMenuPage.SuggestedSkillTest = skilltest;
                return SongEndSuggestion.TakeSkillTest;
            }
            PlayVoice(SoundBank.VoiceOverID.SES_Perfect);

            // In piano mode a perfect run suggests LearnByHeart instead of the forward action.
            if (PianoModeManager.IsPianoMode())
                return SongEndSuggestion.LearnByHeart;

            return GetContinueButtonAction();
        }
        // For songs below level 3 a skill test is suggested even when not every part was perfect,
        // as long as one is available and unused.
        if (SingletonBehaviour<MainGameplayController>.Instance.SongData.Level < 3 && skilltest != null && !HasSuggestedSkillTestTooManyTimes)
        {
            SongEndMenuPage.SuggestedSkillTest = skilltest;
            return SongEndSuggestion.TakeSkillTest;
        }
        // Example: ratio 0.98 gives AlmostPerfect; 0.95 falls through to praise and the forward
        // action.
        if (ratio > .975f)
        {
            return SongEndSuggestion.AlmostPerfect;
        }

        PlayVoice(SoundBank.VoiceOverID.SES_WellDone);
        return GetContinueButtonAction();
    }

    /// <summary>
    /// Returns null when the song has level 0, no part was played perfectly, no mission is running,
    /// the mission offers no skill test or the offered one already has progress.
    /// </summary>
    public Section SuggestNextSkillTestMission()
    {
        if (SingletonBehaviour<MainGameplayController>.Instance.SongData.Level == 0)
            return null;
        if (SingletonBehaviour<ScoringHandler>.Instance.HowManyPerfectPartsInCurrentlyPlayedSong() == 0)
            return null;

        var mission = MissionManager.CurrentMission;
        if (mission == null)
            return null;

        var skilltest = mission.SuggestNextSkillMission(mission.Category);
        if (skilltest == null)
            return null;
        if (skilltest.CompletionRate > 0f)
            return null;

        return skilltest;
    }

    /// <summary>
    /// Compares perfect parts with all part records of the current song: 3 of 3 is true, 2 of 3
    /// false.
    /// </summary>
    private bool PlayedAllPartsPerfectly()
    {
        int numberOfPerfects = SingletonBehaviour<ScoringHandler>.Instance.HowManyPerfectPartsInCurrentlyPlayedSong();
        int numberOfRecords = SingletonBehaviour<ScoringHandler>.Instance.CurrentSongRecords.Count;

        // Check if all the attempted parts were perfect.
        bool allPartsPerfect = numberOfPerfects == numberOfRecords;
        return allPartsPerfect;
    }

    private bool PlayerFailedInSong()
    {
        return SingletonBehaviour<ScoringHandler>.Instance.PlayerFailedInSong();
    }

    /// <summary>
    /// MasterLevel is floored before comparing: 2.7 on a level-2 song gives 2, which is not higher,
    /// while 3.0 is. With no profile the answer is false.
    /// </summary>
    private bool UserLevelHigherThanSongLevel()
    {
        bool isStudentLevelAboveCurrentSongLevel = false;
        var profile = SingletonBehaviour<ProfileManager>.Instance.Current;
        if (profile != null)
        {
            int studentLevel = (int)Mathf.Floor(profile.MasterLevel);
            int songLevel = SingletonBehaviour<MainGameplayController>.Instance.SongData.Level;
            if (studentLevel > songLevel)
            {
                isStudentLevelAboveCurrentSongLevel = true;
            }
        }
        return isStudentLevelAboveCurrentSongLevel;
    }

    /// <summary>
    /// Final step for every suggestion: applies daily-lesson overrides, records the result, plays
    /// its voice, fills both buttons and remembers it for the next song end.
    /// </summary>
    private void SetNextAction(SongEndSuggestion action)
    {
        // If current stage is active and completed, returning to daily lesson should be the default suggestion.
        if (DailyLesson.IsCurrentStageRunningAndCompleted)
        {
            action = SongEndSuggestion.ContinueDailyLesson;
        }
        else if (DailyLesson.IsStageRunning)   // If daily lesson is running, but current stage is not activated and completed yet.
        {
            // Overwrite the default suggestions
            switch (action)
            {
                // During a running stage that is not yet complete, these suggestions lead away
                // from the lesson, so they become the next part if one exists, otherwise
                // continuing the lesson when the task is done, or else a retry.
                case SongEndSuggestion.TakeSkillTest:
                case SongEndSuggestion.FinishMission:
                case SongEndSuggestion.Timing:
                    if (IsNextPartAvailable())
                    {
                        action = SongEndSuggestion.NextPart;
                    }
                    else if (DailyLesson.TaskRepository.FindTask(DailyLesson.CurrentStage.CurrentTask).IsCompleted)
                    {
                        action = SongEndSuggestion.ContinueDailyLesson;
                    }
                    else
                    {
                        action = SongEndSuggestion.TryAgain;
                    }
                    break;
                // Inside a lesson a retry is replaced by practice mode.
                case SongEndSuggestion.TryAgain:
                    action = SongEndSuggestion.PlayInPracticeMode;
                    break;
                // A finished task overrides NextPart so the player returns to the lesson.
                case SongEndSuggestion.NextPart:
                    if (DailyLesson.TaskRepository.FindTask(DailyLesson.CurrentStage.CurrentTask).IsCompleted)
                    {
                        action = SongEndSuggestion.ContinueDailyLesson;
                    }
                    break;
            }
        }
        nextAction = action;
        // Counted after the overrides, so a skill test replaced by a lesson action does not use up
        // the one allowed suggestion.
        if (action == SongEndSuggestion.TakeSkillTest)
        {
            takeSkilltestSuggestionCount++;
        }

        var voiceOver = GetActionVoice(nextAction);
        if (voiceOver.HasValue)
        {
            PlayVoice(voiceOver.Value);
        }

        NextActionText.text = GetActionText(nextAction);

        // Set Continue button visibility
        var shouldShowContinue = ShouldShowContinue();
        ContinueButton.gameObject.SetActive(shouldShowContinue);

        if (shouldShowContinue)
        {
            // Computed after nextAction is set, so GetContinueButtonAction sees a final TryAgain
            // or PlayInPracticeMode and can offer SkipDailyLessonTask.
            continueAction = GetContinueButtonAction();
            ContinueText.text = GetActionText(continueAction);
        }

        // Stored only after all overrides, so the next song end's escalation check sees what was
        // actually suggested.
        previousAction = nextAction;
    }

    /// <summary>
    /// Shows the second button only when the main action is not already a way forward, or when a
    /// failed player may skip the lesson task.
    /// </summary>
    private bool ShouldShowContinue()
    {
        // If were inside lesson mode and current stage is completed, there is nothing to show for Continue button.
        if (DailyLesson.IsStageRunning)
        {
            // In a running stage the button is hidden when the stage is done or the current task
            // is still unfinished.
            if (DailyLesson.IsCurrentStageCompleted || !DailyLesson.TaskRepository.FindTask(DailyLesson.CurrentStage.CurrentTask).IsCompleted)
            {
                return false;
            }
        }

        bool playerFailed = PlayerFailedInSong();
        var suggestion = nextAction;
        // True when the main suggestion is a remedy such as a retry, practice, timing check or
        // skill test rather than a forward move.
        bool alternativesToFailAvailable = suggestion != SongEndSuggestion.Continue
            && suggestion != SongEndSuggestion.NextPart
            && suggestion != SongEndSuggestion.NextSong
            && suggestion != SongEndSuggestion.FinishMission
            && suggestion != SongEndSuggestion.ContinueDailyLesson;


        // Example: a passed song suggesting Timing shows Continue; a passed song suggesting
        // NextSong does not, since the main button already moves on.
        if (!playerFailed && alternativesToFailAvailable)
        {
            return true;
        }

        // Make sure player can skip the task if DailyLesson is running.
        return playerFailed && DailyLesson.IsStageRunning && DailyLesson.CurrentStage.CanUserSkip.Value;
    }

    /// <summary>
    /// Maps a suggestion to its button label; Continue and any value not listed fall to the default
    /// label.
    /// </summary>
    private string GetActionText(SongEndSuggestion suggestion)
    {
        string displayButtonText = null;

        switch (suggestion)
        {
            case SongEndSuggestion.TryAgain:
                displayButtonText = "Try again";
                break;
            case SongEndSuggestion.PlayInPracticeMode:
                displayButtonText = "Play in practice mode";
                break;
            case SongEndSuggestion.AlmostPerfect:
                displayButtonText = "Perfect it";
                break;
            case SongEndSuggestion.Timing:
                displayButtonText = "Check timing";
                break;
            case SongEndSuggestion.TroubleshootAudio:
                displayButtonText = "Troubleshooting";
                break;
            case SongEndSuggestion.OpenTuner:
                displayButtonText = "Check tuning";
                break;
            case SongEndSuggestion.TakeSkillTest:
                displayButtonText = "Take a skill test";
                break;
            case SongEndSuggestion.NextPart:
                displayButtonText = "Next part";
                break;
            case SongEndSuggestion.NextSong:
                displayButtonText = "Next song";
                break;
            case SongEndSuggestion.FinishMission:
                displayButtonText = "Finish mission";
                break;
            case SongEndSuggestion.ContinueDailyLesson:
                displayButtonText = "Continue lesson";
                break;
            case SongEndSuggestion.SkipDailyLessonTask:
                displayButtonText = "Skip task";
                break;
            case SongEndSuggestion.LearnByHeart:
                displayButtonText = "Learn by heart";
                break;
            default:
                displayButtonText = "Continue";
                break;
        }

        return displayButtonText;
    }

    /// <summary>
    /// Only remedy suggestions have a voice; forward actions return null and stay silent.
    /// </summary>
    private SoundBank.VoiceOverID? GetActionVoice(SongEndSuggestion suggestion)
    {
        SoundBank.VoiceOverID? suggestionVO = null;
        switch (suggestion)
        {
            case SongEndSuggestion.TryAgain:
                // Unity's integer Random.Range excludes the maximum, so 0, 1 or 2 comes back and
                // SES_DoBetter plays one time in three.
                int choose_vo = Random.Range(0, 3);
                if (choose_vo == 0)
                    suggestionVO = SoundBank.VoiceOverID.SES_DoBetter;
                else
                    suggestionVO = SoundBank.VoiceOverID.SES_TryAgain;
                break;
            case SongEndSuggestion.PlayInPracticeMode:
                suggestionVO = SoundBank.VoiceOverID.SES_PlayParticeMode;
                break;
            case SongEndSuggestion.TakeSkillTest:
                suggestionVO = SoundBank.VoiceOverID.SES_TooEasy;
                break;
            case SongEndSuggestion.AlmostPerfect:
                suggestionVO = SoundBank.VoiceOverID.SES_AlmostPerfect;
                break;
            case SongEndSuggestion.Timing:
                suggestionVO = SoundBank.VoiceOverID.SES_Timing;
                break;
        }

        return suggestionVO;
    }

    /// <summary>
    /// Picks the forward action: next part first, then the lesson, then the mission's next song or
    /// its end, falling back to Continue outside any mission.
    /// </summary>
    private SongEndSuggestion GetContinueButtonAction()
    {
        if (IsNextPartAvailable())
        {
            return SongEndSuggestion.NextPart;
        }

        if (DailyLesson.IsStageRunning)
        {
            // A player still told to retry an unfinished task may skip it instead, except in
            // development mode, where the lesson is continued.
            if ((nextAction == SongEndSuggestion.PlayInPracticeMode || nextAction == SongEndSuggestion.TryAgain)
                && !DailyLesson.TaskRepository.FindTask(DailyLesson.CurrentStage.CurrentTask).IsCompleted
                && !DeveloperMode.DevelopmentMode)
            {
                return SongEndSuggestion.SkipDailyLessonTask;
            }
            return SongEndSuggestion.ContinueDailyLesson;
        }

        var ongoingMission = MissionManager.CurrentMission;
        var ongoingTask = MissionManager.CurrentTask;
        if (ongoingMission == null || ongoingTask == null)
        {
            return SongEndSuggestion.Continue;
        }

        // Example: with 5 tasks, index 3 gives NextSong and index 4, the last, gives
        // FinishMission.
        var index = ongoingMission.GetIndex(ongoingTask);
        if (index < ongoingMission.Tasks.Count - 1)
        {
            return SongEndSuggestion.NextSong;
        }

        return SongEndSuggestion.FinishMission;
    }

    /// <summary>
    /// Only a single loaded part can have a next one. Example: part 2 loaded in a 4-part song gives
    /// 3 &lt; 4, true; part 3 gives false.
    /// </summary>
    private bool IsNextPartAvailable()
    {
        if (SingletonBehaviour<MainGameplayController>.Instance.LoadedPartIds.Length != 1)
            return false;
        var nextPartId = SingletonBehaviour<MainGameplayController>.Instance.LoadedPartIds[0] + 1;
        var numberOfParts = SingletonBehaviour<MainGameplayController>.Instance.SongData.AuxData.PartCount;
        return nextPartId < numberOfParts;
    }

    /// <summary>
    /// Returns 0 when no song data is loaded.
    /// </summary>
    private int CountPartsInWholeSong()
    {
        int partsInWholeSong = 0;
        var songData = SingletonBehaviour<MainGameplayController>.Instance.SongData;
        if (songData != null)
        {
            partsInWholeSong = songData.AuxData.PartCount;
        }
        return partsInWholeSong;
    }

    /// <summary>
    /// True for one part record in a song with more than one part; a single-part song never counts.
    /// </summary>
    private bool PlayedOnlyOneSongPart()
    {
        bool result = false;
        int partsInWholeSong = CountPartsInWholeSong();
        var records = SingletonBehaviour<ScoringHandler>.Instance.CurrentSongRecords;
        int numberOfCompletedParts = records.Count;

        // If user played only one part of the song and the song has multiple parts, it is likely that he only played a starter part of the song.
        // We don't want to suggest higher levels in this case.
        if (numberOfCompletedParts == 1 && partsInWholeSong > 1)
        {
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Both clicks pass the stored action to the song-end page, which decides whether it can run
    /// it.
    /// </summary>
    public void NextActionClicked()
    {
        MenuPage<SongEndMenuPage>.Instance.TryExecuteSuggestedAction(nextAction);
    }

    public void ContinueClicked()
    {
        MenuPage<SongEndMenuPage>.Instance.TryExecuteSuggestedAction(continueAction);
    }

    /// <summary>
    /// Adds the wait time stored by DoMissionFeedback to every voice-over played through the base
    /// class.
    /// </summary>
    protected override void PlayVoice(SoundBank.VoiceOverID voiceOverId)
    {
        PlayVoice(voiceOverId, voiceoverWaitTime);
    }

    /// <summary>
    /// The negative values mirror SuggestionManager.LoginSuggestion so an audio-error suggestion
    /// can be cast straight across.
    /// </summary>
    public enum SongEndSuggestion
    {
        TryAgain = -3,
        TroubleshootAudio = -2,
        OpenTuner = -1,
        TakeSkillTest = 0,
        PlayInPracticeMode = 1,
        NextPart = 2,
        NextSong = 3,
        FinishMission = 4,
        AlmostPerfect = 5,
        Timing = 6,
        Continue = 7,
        ContinueDailyLesson = 8,
        SkipDailyLessonTask = 9,
        LearnByHeart = 10
    }
}
