/*
 * Chooses up to three action suggestions (primary, secondary, tertiary) for a daily-lesson stage
 * menu, based on the current stage and the tracked completion of the stage's latest task.
 * GetCallToAction returns a lone Continue when the stage is finished or waiting for a path choice.
 * In overview mode it returns a fixed Play, Practice and Skip set. Otherwise it defers to the base
 * class. The primary, secondary and tertiary overrides each branch on whether the current task is
 * a song task or an exercise. Both constructor delegates are invoked afresh on every call, so
 * their answers can change between suggestions.
 */
using System;
using UniRx;
using Privaren.Models;

public class DailyLessonCallToActionSuggester : SongActionSuggester
{
    private readonly Func<bool> isContinuingPrevious;
    private readonly Func<SongOverviewAndEndMenuPage.DisplayMode> lessonStateEvaluator;

    public DailyLessonCallToActionSuggester(
        Func<bool> isContinuingPrevious,
        Func<SongOverviewAndEndMenuPage.DisplayMode> lessonStateEvaluator)
    {
        this.isContinuingPrevious = isContinuingPrevious;
        this.lessonStateEvaluator = lessonStateEvaluator;
    }

    /// <summary>
    /// True when the stage is completed or needs the player to pick a path; GetCallToAction then
    /// offers only Continue.
    /// </summary>
    public bool ShouldMoveForward
    {
        get
        {
            return CurrentStage.IsCompleted.Value || CurrentStage.RequiresPathSelection.Value;
        }
    }

    private DailyLessonStage CurrentStage => DailyLesson.CurrentStage;

    private Task CurrentTask => CurrentStage.LatestTask;

    /// <summary>
    /// Goes through the repository on every access, and the repository creates and caches a
    /// completion the first time a task is seen, so reading this can add an entry.
    /// </summary>
    private DailyLessonTaskCompletion CurrentTaskCompletion => DailyLesson.TaskRepository.GetCompletion(CurrentTask);

    private bool CanSkip => CurrentStage.CanUserSkip.Value;

    private bool IsCurrentTaskASong => CurrentTask is SongTask;

    public override UniRx.Tuple<SongActionSuggestion, SongActionSuggestion, SongActionSuggestion> GetCallToAction()
    {
        if (ShouldMoveForward)
        {
            return UniRx.Tuple.Create(SongActionSuggestion.Continue, SongActionSuggestion.None, SongActionSuggestion.None);
        }

        // In overview mode, Play is always offered, Practice only for a song task and Skip only
        // when the stage allows it; an empty slot is None.
        if (lessonStateEvaluator() == SongOverviewAndEndMenuPage.DisplayMode.Overview)
        {
            return UniRx.Tuple.Create(
                SongActionSuggestion.Play,
                IsCurrentTaskASong ? SongActionSuggestion.Practice : SongActionSuggestion.None,
                CanSkip ? SongActionSuggestion.Skip : SongActionSuggestion.None);
        }

        return base.GetCallToAction();
    }

    protected override SongActionSuggestion GetPrimarySuggestion()
    {
        return IsCurrentTaskASong ? GetSongPrimarySuggestion() : GetExercisePrimarySuggestion();
    }

    protected override SongActionSuggestion GetSecondarySuggestion(SongActionSuggestion primarySuggestion)
    {
        return IsCurrentTaskASong ? GetSongSecondarySuggestion(primarySuggestion) : GetExerciseSecondarySuggestion();
    }

    protected override SongActionSuggestion GetTertiarySuggestion(
        SongActionSuggestion primarySuggestion, SongActionSuggestion secondarySuggestion)
    {
        // When the primary is Continue the tertiary is None, so the Continue below cannot appear
        // in two slots.
        if (primarySuggestion.Type == SongActionType.Continue)
        {
            return SongActionSuggestion.None;
        }

        // A completed task gets Continue; otherwise Skip if the stage allows it, else None.
        return CurrentTaskCompletion.IsCompleted
            ? SongActionSuggestion.Continue
            : (CanSkip ? SongActionSuggestion.Skip : SongActionSuggestion.None);
    }

    private SongActionSuggestion GetSongPrimarySuggestion()
    {
        // A status suggestion other than None takes priority over every star-based choice below.
        SongActionSuggestion unsupportedPrimarySuggestion = GetStatusSuggestion();
        if (unsupportedPrimarySuggestion.Type != SongActionType.None)
        {
            return unsupportedPrimarySuggestion;
        }

        // LatestMinStarCount stays 0 until every song part has stats. With 0 stars, a Learn stage
        // that is not being continued gets Practice; a continued, incomplete task gets Play; and,
        // for example, an Explore stage not being continued gets PlayAgain. Two, three or any
        // other unlisted count gives Continue.
        switch (CurrentTaskCompletion.LatestMinStarCount)
        {
            case 0:
                return CurrentStage.Key == DailyLessonKey.Learn && !isContinuingPrevious()
                    ? SongActionSuggestion.Practice
                    : (isContinuingPrevious() && !CurrentTaskCompletion.IsCompleted) ? SongActionSuggestion.Play : SongActionSuggestion.PlayAgain;

            case 1:
                return (isContinuingPrevious() && !CurrentTaskCompletion.IsCompleted) ? SongActionSuggestion.Play : SongActionSuggestion.PlayAgain;

            // Four stars gives Continue with an added voiceover.
            case 4:
                return SongActionSuggestion.Customize(SongActionSuggestion.Continue, Voiceovers.Voice.SES_Perfect);

            default:
                return SongActionSuggestion.Continue;
        }
    }

    private SongActionSuggestion GetExercisePrimarySuggestion()
    {
        // An exercise offers Continue once complete, else PlayAgain.
        return CurrentTaskCompletion.IsCompleted ? SongActionSuggestion.Continue : SongActionSuggestion.PlayAgain;
    }

    private SongActionSuggestion GetSongSecondarySuggestion(SongActionSuggestion primarySuggestion)
    {
        // Practice is the secondary only beside a Play primary while continuing an incomplete
        // task; every non-Play primary gets PlayAgain here.
        if (primarySuggestion.Type == SongActionType.Play)
        {
            return (isContinuingPrevious() && !CurrentTaskCompletion.IsCompleted) ? SongActionSuggestion.Practice : SongActionSuggestion.None;
        }

        return SongActionSuggestion.PlayAgain;
    }

    private SongActionSuggestion GetExerciseSecondarySuggestion()
    {
        // A completed exercise gets PlayAgain as its secondary, since Continue is already the
        // primary.
        return CurrentTaskCompletion.IsCompleted ? SongActionSuggestion.PlayAgain : SongActionSuggestion.None;
    }
}
