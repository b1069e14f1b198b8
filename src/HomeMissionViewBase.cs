/*
 * Each populate fills the card's category label in upper case and resets its level display from
 * the base class's Mission, and wires the button once so a click opens the guided mission page for
 * whichever Mission is current.
 */
#pragma warning disable 0649
using UnityEngine;
using UnityEngine.UI;

public class HomeMissionViewBase : MissionViewBase
{
    [SerializeField] protected Text title;
    [SerializeField] private Text category;
    [SerializeField] private LevelDisplayBaseController levelDisplay;
    [SerializeField] private Button button;
    /// <summary>
    /// Without this flag, every repopulate would add another click listener and open the page
    /// several times per click.
    /// </summary>
    private bool clickListenerAdded;

    protected override void Populate(bool skipAnimation)
    {
        category.text = Mission.FormattedCategory.ToUpper();
        levelDisplay.Reset(Mission.Level, true);

        // The listener is added on the first populate only; it reads Mission when clicked.
        if (!clickListenerAdded)
        {
            clickListenerAdded = true;
            button.onClick.AddListener(() =>
            {
                GuidedMissionMenuPage.Show(Mission, false);
            });
        }

    }
}
