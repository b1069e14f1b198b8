/*
 * Fills a daily-goal panel: the scaled current and target counts go to the dial, the heading is
 * fixed text, and the all-time best is shown in bold.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyGoalActivityView : MonoBehaviour
{
    [SerializeField]
    private Text heading;

    [SerializeField]
    private Text subheading;

    [SerializeField]
    private DailyGoalDial dial;

    public void Initialize(ActivityData.DailyGoalProgress status)
    {
        dial.Initialize(status.CurrentCountScaled, status.TargetScaled);
        heading.text = "Today’s goal";
        subheading.text = string.Format("All-time best: <b>{0}</b>", status.Best);
    }
}
