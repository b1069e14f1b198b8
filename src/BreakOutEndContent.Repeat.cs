/*
 * Fills the Breakout end screen from the game result. The star view is shown only when there is at
 * least one star. The description either congratulates the player for destroying every block or
 * reports how many were destroyed and asks for a retry. The hit and missed counts are then written
 * to their labels.
 */
using UnityEngine;
using UnityEngine.UI;
using Privaren.Models;

public class BreakOutEndContent : MonoBehaviour
{
    [SerializeField]
    SongStarView starView;

    [SerializeField]
    Text hittedAmountLabel;

    [SerializeField]
    Text missedAmountLabel;

    [SerializeField]
    Text descriptionLabel;

    public void Initialize(Task task, BreakOutGameData gameData)
    {
        var showStars = gameData.Stars > 0;
        starView.gameObject.SetActive(showStars);
        if (showStars)
            starView.SetStars(gameData.Stars);

        var description = string.Empty;
        if (gameData.DestroyedBlocks == gameData.TotalBlocks)
            description = "Destroyed all " + gameData.TotalBlocks + " blocks! Good job!";
        else
        {
            description = "Destroyed " + gameData.DestroyedBlocks + " of " + gameData.TotalBlocks + " blocks!";
            description += "\nTry again!";
        }
        descriptionLabel.text = description;

        hittedAmountLabel.text = gameData.DestroyedBlocks.ToString();
        // Missed is total minus destroyed, so 7 destroyed of 10 blocks shows 3.
        missedAmountLabel.text = (gameData.TotalBlocks - gameData.DestroyedBlocks).ToString();
    }
}
