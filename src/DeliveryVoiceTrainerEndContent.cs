/*
 * Fills the delivery trainer end screen with the mean accuracy, the longest chain and the score,
 * followed by a fixed congratulation message.
 */
using UnityEngine;
using UnityEngine.UI;
using Privaren.Models;

public class DeliveryVoiceTrainerEndContent : MonoBehaviour
{
    public MinigamesProgressCircleBar AccuracyProgressBar;
    public Text MaxChainLabel;
    public Text ScoreLabel;
    public Text DescriptionLabel;

    public void Initialize(Task task, TrainingScoreStats gameData)
    {
        // Mean accuracy is the accumulated sum divided by the result count. With no results it
        // shows 0, which avoids dividing by zero.
        AccuracyProgressBar.SetValue(
            gameData.NumberOfAccuracyResults > 0
                ? gameData.AccuracySum / gameData.NumberOfAccuracyResults
                : 0f);
        MaxChainLabel.text = gameData.MaximumChain.ToString();
        ScoreLabel.text = gameData.Score.ToString();

        var description = "Congratulations! You finished the level!";
        DescriptionLabel.text = description;
    }
}
