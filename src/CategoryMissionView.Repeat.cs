/*
 * Shows the mission's formatted category in upper case on a label.
 */
using UnityEngine.UI;

public class CategoryMissionView : MissionViewBase {
    public Text Category;

    protected override void Populate(bool animate) {
        Category.text = Mission.FormattedCategory.ToUpper();
    }
}
