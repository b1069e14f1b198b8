/*
 * Shows the bound mission's formatted category as upper-case text.
 */
using UnityEngine.UI;

public class CategoryMissionView : MissionViewBase {
    public Text Category;

    protected override void Populate(bool animate) {
        Category.text = Mission.FormattedCategory.ToUpper();
    }
}
