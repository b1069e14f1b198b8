/*
 * Fills the delivery voice trainer end panel with average accuracy, longest chain, score and a
 * fixed congratulation line.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeliveryVoiceTrainerEndContent : MonoBehaviour
{
    public MinigamesProgressCircleBar AccuracyProgressBar;
    public Text MaxChainLabel;
    public Text ScoreLabel;
    public Text DescriptionLabel;

    public void Initialize(MinigameTask task, VoiceDeliveryStatistics stats)
    {
        // The average is AccuracySum divided by the result count, and 0 when there are no results,
        // which avoids dividing by zero.
        AccuracyProgressBar.SetValue(stats.NumberOfAccuracyResults > 0 ? stats.AccuracySum / stats.NumberOfAccuracyResults : 0);
        MaxChainLabel.text = stats.MaximumChain.ToString();
        ScoreLabel.text = stats.Score.ToString();
        string description = "Congratulations! You finished the level!";
        DescriptionLabel.text = description;
    }
}
