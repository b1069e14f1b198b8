#pragma warning disable 0649
using UnityEngine;
using UnityEngine.UI;

public class HomeMissionViewBase : MissionViewBase
{
    [SerializeField] protected Text title;
    [SerializeField] private Text category;
    [SerializeField] private LevelDisplayBaseController levelDisplay;
    [SerializeField] private Button button;

    protected override void Populate(bool skipAnimation)
    {
        category.text = Mission.FormattedCategory.ToUpper();
        levelDisplay.Reset(Mission.Level, true);

        // A listener is added on every populate. Repeated populates stack click handlers.
        button.onClick.AddListener(() =>
        {
            GuidedMissionMenuPage.Show(Mission, false);
        });

    }
}
