/*
 * Top menu page that creates one activity view in its content on the first open and initializes it
 * with null; later opens reuse it.
 */
using UnityEngine;

public class DailyGoalMenuPage : TopMenuPage<DailyGoalMenuPage>
{
    [SerializeField]
    private ProfileActivityView activityViewPrefab;

    private ProfileActivityView activityViewInstance;

    protected override void Open()
    {
        base.Open();

        if (activityViewInstance != null)
        {
            return;
        }

        activityViewInstance = ((RectTransform)Content.transform).InstantiateUGUI(activityViewPrefab);
        activityViewInstance.Initialize(null);
    }
}
