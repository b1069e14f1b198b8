using System;
using UniRx;
using Privaren.Models;

/// <summary>
/// Picks up to three on-screen actions for the daily lesson. Finished or path-selection stages
/// always get Continue alone.
/// </summary>
public class DailyLessonCallToActionSuggester : CallToActionSuggester
{
    private readonly GuidedPracticeUnitCycle stageCycle;
    private readonly Func<bool> isContinuingPrevious;
    private readonly Func<SongOverviewAndEndMenuPage.LessonState> lessonStateEvaluator;

    public DailyLessonCallToActionSuggester(
        GuidedPracticeUnitCycle stageCycle,
        Func<bool> isContinuingPrevious,
        Func<SongOverviewAndEndMenuPage.LessonState> lessonStateEvaluator)
    {
        this.stageCycle = stageCycle;
        this.isContinuingPrevious = isContinuingPrevious;
        this.lessonStateEvaluator = lessonStateEvaluator;
    }

    public bool ShouldMoveForward
    {
        get
        {
            // A stage that still needs a path choice is treated like a finished one, so the user
            // is sent on rather than asked to replay.
            return CurrentStage.IsCompleted.Value || CurrentStage.RequiresPathSelection.Value;
        }
    }

    private GuidedPracticeUnit CurrentStage => stageCycle.CurrentStage;

    private Task CurrentTask => stageCycle.CurrentStage.LatestTask;

    private DailyLessonTaskCompletion CurrentTaskCompletion => stageCycle.GetInLessonCompletionForTask(CurrentTask);

    private bool CanSkip => CurrentStage.CanUserSkip.Value;

    private bool IsCurrentTaskASong => CurrentTask is Song;

    public override UniRx.Tuple<CallToAction.Action, CallToAction.Action, CallToAction.Action> GetCallToAction()
    {
        if (ShouldMoveForward)
        {
            return UniRx.Tuple.Create(CallToAction.Action.Continue, CallToAction.Action.None, CallToAction.Action.None);
        }

        // With no game played yet, offer Play first, Practice only for songs, and Skip only when
        // the stage allows it.
        if (lessonStateEvaluator() == SongOverviewAndEndMenuPage.LessonState.NoGame)
        {
            return UniRx.Tuple.Create(
                CallToAction.Action.Play,
                IsCurrentTaskASong ? CallToAction.Action.Practice : CallToAction.Action.None,
                CanSkip ? CallToAction.Action.Skip : CallToAction.Action.None);
        }

        return base.GetCallToAction();
    }

    protected override CallToAction.Action GetPrimarySuggestion()
    {
        return IsCurrentTaskASong ? GetSongPrimarySuggestion() : GetExercisePrimarySuggestion();
    }

    protected override CallToAction.Action GetSecondarySuggestion(CallToAction.Action primarySuggestion)
    {
        return IsCurrentTaskASong ? GetSongSecondarySuggestion(primarySuggestion) : GetExerciseSecondarySuggestion();
    }

    protected override CallToAction.Action GetTertiarySuggestion(
        CallToAction.Action primarySuggestion, CallToAction.Action secondarySuggestion)
    {
        // Continue as primary already moves on, so a third button would be redundant.
        if (primarySuggestion.Type == CallToAction.ActionType.Continue)
        {
            return CallToAction.Action.None;
        }

        return CurrentTaskCompletion.IsCompleted
            ? CallToAction.Action.Continue
            : (CanSkip ? CallToAction.Action.Skip : CallToAction.Action.None);
    }

    private CallToAction.Action GetSongPrimarySuggestion()
    {
        CallToAction.Action unsupportedPrimarySuggestion = GetUnsupportedPrimarySuggestion();
        if (unsupportedPrimarySuggestion.Type != CallToAction.ActionType.None)
        {
            return unsupportedPrimarySuggestion;
        }

        // The star count is the lowest over all song parts, and stays 0 until every part has
        // stats, so one unplayed part keeps the suggestion at 0 stars.
        switch (CurrentTaskCompletion.LatestMinStarCount)
        {
            case 0:
                // In the Learn stage a fresh start with no stars suggests Practice. When resuming
                // an unfinished task it suggests Play; otherwise PlayAgain.
                return CurrentStage.Key == DailyLessonKey.Learn && !isContinuingPrevious()
                    ? CallToAction.Action.Practice
                    : (isContinuingPrevious() && !CurrentTaskCompletion.IsCompleted) ? CallToAction.Action.Play : CallToAction.Action.PlayAgain;

            case 1:
                return (isContinuingPrevious() && !CurrentTaskCompletion.IsCompleted) ? CallToAction.Action.Play : CallToAction.Action.PlayAgain;

            // Four stars carries the perfect classification. Two, three or any other count falls
            // to plain Continue.
            case 4:
                return CallToAction.Action.WithClassification(CallToAction.Action.Continue, LessonQualityClassifier.Classification.SES_Perfect);

            default:
                return CallToAction.Action.Continue;
        }
    }

    private CallToAction.Action GetExercisePrimarySuggestion()
    {
        return CurrentTaskCompletion.IsCompleted ? CallToAction.Action.Continue : CallToAction.Action.PlayAgain;
    }

    private CallToAction.Action GetSongSecondarySuggestion(CallToAction.Action primarySuggestion)
    {
        if (primarySuggestion.Type == CallToAction.ActionType.Play)
        {
            // Practice sits beside Play only when resuming an unfinished task.
            return (isContinuingPrevious() && !CurrentTaskCompletion.IsCompleted) ? CallToAction.Action.Practice : CallToAction.Action.None;
        }

        return CallToAction.Action.PlayAgain;
    }

    private CallToAction.Action GetExerciseSecondarySuggestion()
    {
        return CurrentTaskCompletion.IsCompleted ? CallToAction.Action.PlayAgain : CallToAction.Action.None;
    }
}
