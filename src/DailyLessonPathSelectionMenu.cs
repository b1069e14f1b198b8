/*
 * Offers each LearnPathType value as a choice of today's practice path, labelled by its category
 * name, preselects the current stage's path, and passes the clicked option to SetPathSelection.
 */
using System.Linq;
using UnityEngine;
using static DailyLesson;

public class DailyLessonPathSelectionMenu : DailyLessonChoiceMenu<StagePathOption, DailyLessonStagePathToggleButton>
{
    public DailyLessonPathSelectionMenu() { }

    public override void Initialize()
    {
    	// Union drops duplicates, so Knowledge appears once; each option holds the enum's int
    	// value.
    	var options = System.Enum.GetValues(typeof(LearnPathType)).Cast<LearnPathType>().Union(new LearnPathType[] { LearnPathType.Knowledge, }).Select( v => new StagePathOption( (int)v, StringFormatter.GetCategoryName(v.ToString()) )).ToList();
        // Null when the current stage has no path yet, so Initialize then receives a null default.
        var defaultOption = options.FirstOrDefault(v => v.Value == (int?)CurrentStage.Path);

        Initialize(options, "What skills would you like to practice today?", defaultOption);
    }

    protected override void OnOptionClicked(StagePathOption option)
    {	
    	SetPathSelection(option);
    }
}
