/*
 * Fills the break-out end panel from a BreakOutResult: a star row shown only when stars were
 * earned, a summary sentence, and counts of destroyed and remaining blocks.
 */
using UnityEngine;
using UnityEngine.UI;

public class BreakOutEndContent : MonoBehaviour
{
    [SerializeField]
    private SongStarView starView;
    [SerializeField]
    private Text hittedAmountLabel;
    [SerializeField]
    private Text missedAmountLabel;
    [SerializeField]
    private Text descriptionLabel;

    public void Initialize(MinigameTask task, BreakOutResult stats)
    {
        // Zero stars hides the star view entirely instead of showing empty stars.
        bool showStarView = stats.Stars > 0;
        starView.gameObject.SetActive(showStarView);
        if (showStarView)
        {
            starView.SetStars(stats.Stars, true, 1f);
        }

        string description = string.Empty;

        if (stats.DestroyedBlocks == stats.TotalBlocks)
        {
            description = "Destroyed all " + stats.TotalBlocks + " blocks! Good job!";
        }
        else
        {
            description = "Destroyed " + stats.DestroyedBlocks + " of " + stats.TotalBlocks + " blocks!";
            description += "\nTry again!";
        }

        descriptionLabel.text = description;

        hittedAmountLabel.text = stats.DestroyedBlocks.ToString();
        // The missed count is derived: for example, 12 total and 9 destroyed shows 3.
        missedAmountLabel.text = (stats.TotalBlocks - stats.DestroyedBlocks).ToString();
    }
}
