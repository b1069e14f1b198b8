/*
 * Picks the follow-up shown after a skill test ends: it scores the current song records, shows the
 * pass or fail panel, tints the themed graphics, writes the result text and chooses one
 * NextAction. DoSkilltestFeedback is the entry point; it lets a notification error replace weak
 * results, then SetNextAction remaps choices during a daily lesson, stores the choice, plays its
 * voice-over and labels the button. NextActionClicked later hands the stored choice to the end
 * menu page, so DoSkilltestFeedback must run first to set SkillTestEndMenuPage.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class SkillTestEndSuggestionManager : SuggestionManager
{
    public GameObject SuccessRoot;
    public GameObject FailRoot;
    public GameObject NextActionButton;
    public Text NextActionText;
    public Text Description;
    public Graphic[] ColoredGraphics;
    /// <summary>
    /// Delay handed to the base PlayVoice overload for every voice-over started from this screen.
    /// </summary>
    private const float VoiceOverDelaySeconds = 3f;

    public SkillTestEndMenuPage SkillTestEndMenuPage { get; private set; }
    public SkilltestMissionTask SkillTestTask { get { return SkillTestEndMenuPage.SkillTestTask; } }

    /// <summary>
    /// The action that NextActionClicked executes; only SetNextAction writes it, since the local of
    /// the same name in DoSkilltestFeedback shadows it.
    /// </summary>
    private NextAction nextAction;

    /// <summary>
    /// In this file the negative members are reached only by casting a notification error, so their
    /// numbers must match the SuggestedAction values being cast.
    /// </summary>
    public enum NextAction
    {
        TryAgain = -3,
        TroubleshootAudio = -2,
        OpenTuner = -1,

        Continue = 0,

        TakeNextSkillTest = 1,
        RetrySkillTest = 2,

        BackToMissions = 3,
        BackToLesson = 4,
    }

    public void DoSkilltestFeedback(SkillTestEndMenuPage skillTestEndMenuPage)
    {
        SkillTestEndMenuPage = skillTestEndMenuPage;

        // When feedback is withheld, both panels are hidden and the method returns before
        // SetNextAction, so no voice plays and the button text and stored action stay as they
        // were.
        if (AdLessonController.Instance.NoFeedbackToUser)
        {
            SuccessRoot.SetActive(false);
            FailRoot.SetActive(false);

            // Disable coloring of graphics
            foreach (var graphic in ColoredGraphics)
            {
                graphic.color = Theme.Grey6;
            }

            // Set text to surpress feedback
            Description.text = "You will not receive feedback until your next lesson is available";

            return;
        }

        NextAction nextAction = HandleSkilltestFeedback();

        SuggestionManager.SuggestedAction? notificationError = GetNotificationError();
        if (notificationError.HasValue)
        {
            // A positive outcome (Continue or TakeNextSkillTest) keeps the skill-test action; any
            // other outcome is replaced by the notification error, cast by its numeric value into
            // NextAction.
            bool overwriteAction = (nextAction == NextAction.Continue || nextAction == NextAction.TakeNextSkillTest);
            if (overwriteAction)
                SetNextAction(nextAction);
            else
                SetNextAction((NextAction)notificationError);
        }
        else
            SetNextAction(nextAction);
    }


    NextAction HandleSkilltestFeedback()
    {
        // The 0.6 argument goes to SkillTestResult.Create; the 0.5 and 0.85 checks below are
        // separate cut-offs on SuccessRatio.
        SkillTestResult result = SkillTestResult.Create(ScoringHandler.Instance.CurrentSongRecords, 0.6f);

        // A song the scoring handler marks as failed counts as a failure even when result.Passed
        // is true.
        bool success = !ScoringHandler.Instance.PlayerFailedInSong() && result.Passed;

        SuccessRoot.SetActive(success);
        FailRoot.SetActive(!success);

        foreach (var graphic in ColoredGraphics)
        {
            ButtonAnimator.ChangeGraphicColor(graphic, success ? Theme.Green : Theme.Orange);
        }

        if (!success)
        {
            // Try again message...
            if (result.SuccessRatio >= 0.5f)
            {
                // Example: a failed test with SuccessRatio 0.55 is at least 0.5 and gets the retry
                // suggestion; one with 0.4 falls through to the message below.
                Description.text = string.Format("Almost there! You need to get {0} more notes right to unlock new missions!", result.MoreNotesNeededToPass);
                return NextAction.RetrySkillTest;
            }

            // Do something else message...
            Description.text = string.Format("Oh well. You only got {0} of {1} notes right this time, but don’t worry, there’s plenty songs for your level!", result.TotalCorrectlyPlayedEvents, result.TotalEvents);

            // A clear failure sends the player back to the lesson while a daily lesson stage runs,
            // otherwise back to missions.
            return DailyLesson.IsStageRunning ? NextAction.BackToLesson : NextAction.BackToMissions;
        }

        // Success...
        if (result.SuccessRatio > 0.85f)
        {
            // Only ratios above 0.85 look for a further skill test; exactly 0.85 takes the plain
            // pass path.
            Mission currentMission = this.SkillTestTask.ParentMission;
            // try get next part of the mission, or next mission of the same category and stage
            Mission nextMission;

            // On level 1 every instrument except bass searches the Lead category; bass and all
            // higher levels search the mission's own category.
            if (currentMission.Level == 1 && ProfileManager.CurrentInstrument != Instrument.Bass)
                nextMission = currentMission.FindNextSkillTest("Lead");
            else
                nextMission = currentMission.FindNextSkillTest(currentMission.Category);

            if (nextMission != null)
            {
                Description.text = string.Format("Impressive! You got {0} of {1} notes right.\r\nWant some extra challenge?", result.TotalCorrectlyPlayedEvents, result.TotalEvents);
                // Stored on the end page so it holds the mission this suggestion refers to.
                SkillTestEndMenuPage.SuggestedSkillTest = nextMission;
                return NextAction.TakeNextSkillTest;
            }
        }

        // Reached by a pass with a ratio up to 0.85, or above 0.85 when no next skill test is
        // found.
        Description.text = string.Format("Skill test passed! You got {0} of {1} notes right and unlocked new missions!", result.TotalCorrectlyPlayedEvents, result.TotalEvents);
        return NextAction.Continue;
    }

    void SetNextAction(NextAction action)
    {
        // During a daily lesson stage, suggestions to take another test or go back to missions are
        // turned into Continue before being stored.
        if(DailyLesson.IsStageRunning)
        {
            switch (action)
            {
                case NextAction.TakeNextSkillTest:
                case NextAction.BackToMissions:
                    action = NextAction.Continue;
                    break;
            }
        }

        nextAction = action;

        // Actions without a voice, such as TroubleshootAudio and OpenTuner, return null and play
        // nothing.
        Voiceovers.Voice? voiceOver = GetActionVoice(nextAction);
        if (voiceOver.HasValue)
        {
            PlayVoice(voiceOver.Value);
        }

        NextActionText.text = GetActionText(nextAction);
    }

    private string GetActionText(NextAction action)
    {
        switch (action)
        {
            case NextAction.TryAgain:
                return "Try again";
            case NextAction.TroubleshootAudio:
                return "Troubleshooting";
            case NextAction.OpenTuner:
                return "Check tuning";

            case NextAction.TakeNextSkillTest:
                return "Take next skill test";
            case NextAction.RetrySkillTest:
                return "Retry skill test";

            case NextAction.BackToMissions:
                return "Back to missions";
            case NextAction.BackToLesson:
                return "Back to lesson";

            // Unlisted values, including casts of numbers outside the enum, fall back to Continue.
            case NextAction.Continue:
            default:
                return "Continue";
        }
    }

    private Voiceovers.Voice? GetActionVoice(NextAction action)
    {
        switch (action)
        {
            case NextAction.TryAgain:
                {
                    // Range with int arguments excludes 3, so 0 comes up one time in three:
                    // SES_DoBetter about a third of the time, SES_TryAgain otherwise.
                    int rndVoice = UnityEngine.Random.Range(0, 3);
                    if (rndVoice == 0)
                        return Voiceovers.Voice.SES_DoBetter;
                    else
                        return Voiceovers.Voice.SES_TryAgain;
                }

            case NextAction.TakeNextSkillTest:
                return Voiceovers.Voice.SES_AnotherTest;
            case NextAction.RetrySkillTest:
                return Voiceovers.Voice.SES_AlmostPass;

            case NextAction.BackToMissions:
            case NextAction.BackToLesson:
                return Voiceovers.Voice.SES_TooHard;

            case NextAction.Continue:
                return Voiceovers.Voice.SES_UnlockContent;
        }

        return null;
    }

    public void NextActionClicked()
    {
        // Uses the stored field, so a click before SetNextAction has run executes its default
        // value, Continue.
        SkillTestEndMenuPage.ExecuteSuggestedAction(nextAction);
    }

    #region Voice Over

    protected override void PlayVoice(Voiceovers.Voice voice)
    {
        PlayVoice(voice, VoiceOverDelaySeconds);
    }

    #endregion

}
