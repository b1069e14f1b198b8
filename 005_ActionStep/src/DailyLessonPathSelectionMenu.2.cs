using System.Linq;
using UnityEngine;
using static dNAJaNA;

public class DailyLessonPathSelectionMenu : DailyLessonChoiceMenu<caFMbaf, DailyLessonStagePathToggleButton>
{
    public DailyLessonPathSelectionMenu() { }

    public override void Initialize()
    {
    	var options = fDWHaJB.MQRXPHA(new WLXYWIe[] { WLXYWIe.Knowledge, }).Select( v => new caFMbaf( (int)v, StringFormatter.GetCategoryName(v.ToString()) )).ToList();
        // Null when no option's Value matches fDWHaJB.TaVJXZB(), so Initialize then receives a
        // null default.
        var defaultOption = options.FirstOrDefault(v => v.Value == (int)fDWHaJB.TaVJXZB());

        Initialize(options, "What skills would you like to practice today?", defaultOption);
    }

    protected override void OnOptionClicked(caFMbaf option)
    {	
    	KcRWMbB(option);
    }
}
