/*
 * Fills the shield trainer end screen from a ShieldVoiceTrainerGameResult. Completed controls the
 * statistics panel, the success and fail labels, and the survived or destroyed message. Mean
 * accuracy and the four rating counts are always written, including when the panel is hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using Privaren.Models;

public class ShieldVoiceTrainerEndContent : MonoBehaviour
{
    public GameObject StatisticsContainer;
    public MinigamesProgressCircleBar AccuracyProgressBar;
    public Text GreatLabel;
    public Text GoodLabel;
    public Text OkLabel;
    public Text MehLabel;
    public Text SuccessLabel;
    public Text FailLabel;
    public Text DescriptionLabel;

    public void Initialize(Task task, ShieldVoiceTrainerGameResult gameData)
    {
        StatisticsContainer.SetActive(gameData.Completed);
        // Mean accuracy is AccuracySum divided by the result count; 3.6 over 4 results gives 0.9.
        // A count of zero shows 0.
        AccuracyProgressBar.SetValue(
            gameData.NumberOfAccuracyResults > 0
                ? gameData.AccuracySum / gameData.NumberOfAccuracyResults
                : 0f);
        GreatLabel.text = gameData.NumberOfGreatResults.ToString();
        GoodLabel.text = gameData.NumberOfGoodResults.ToString();
        OkLabel.text = gameData.NumberOfOkResults.ToString();
        MehLabel.text = gameData.NumberOfBadResults.ToString();
        // Exactly one of these two labels is active, chosen by Completed.
        SuccessLabel.gameObject.SetActive(gameData.Completed);
        FailLabel.gameObject.SetActive(!gameData.Completed);

        var description = gameData.Completed ? "Your Nexus survived" : "Your Nexus is destroyed";
        DescriptionLabel.text = description;
    }
}
