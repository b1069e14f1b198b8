/*
 * Shows the current stage's intro headline, a praise prefix followed by a stage summary. After two
 * seconds it marks the stage as introduced, and the timer is tied to this component's lifetime.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using static DailyLesson;
using static DailyLessonKey;
using static DailyLessonRuntimeTracker;

public class DailyLessonStageIntroMenu : DailyLessonMenu
{
    public Text Headline;

    private static readonly TimeSpan Duration = TimeSpan.FromSeconds(2);

    public DailyLessonStageIntroMenu() { }

    public override void Initialize()
    {
        base.Initialize();

        var stageSummary = string.Empty;
        // A key not listed here leaves the summary empty.
        switch (CurrentStage.Key)
        {
            case WarmUp:
                stageSummary = "Let’s warm up first with some songs\nyou’re already familiar with.";
                break;
            case Revision:
                stageSummary = "Let’s review some of the skills\nyou’ve recently learned.";
                break;
            case NewContent:
                stageSummary = "Let’s play some new tasks\nfrom your learning path.";
                break;
            case Bonus:
                stageSummary = "Let’s find more songs\nfor you to enjoy.";
                break;
        }

        Headline.text = GetHeadlinePraise() + stageSummary;

        Observable.Timer(Duration).Subscribe(
            _ => CurrentStage.IsIntroduced.Value = true
        ).AddTo(this);
    }

    private static string GetHeadlinePraise()
    {
        // Praise is shown only after the session has tracked play time, so the first stage of a
        // fresh session gets none, and WarmUp never does.
        if (!HasRuntimeInCurrentSession) return string.Empty;

        switch(CurrentStage.Key)
        {
            case Revision: return "Well done! ";
            case NewContent: return "Way to go! ";
            case Bonus: return "Great work! ";
            default: return string.Empty;
        }
    }
}
