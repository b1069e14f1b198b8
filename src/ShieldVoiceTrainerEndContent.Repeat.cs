/*
 * Fills the shield voice trainer end panel from GenericStats with average accuracy, a count for
 * each grade, a success or fail label, and a sentence on whether the Nexus survived.
 */
using UnityEngine;
using UnityEngine.UI;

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

    public void Initialize(MinigameTask task, GenericStats stats)
    {
        // The statistics are shown only for a completed run, though their labels are filled either
        // way.
        StatisticsContainer.SetActive(stats.Completed);
        AccuracyProgressBar.SetValue(stats.NumberOfAccuracyResults > 0 ? stats.AccuracySum / stats.NumberOfAccuracyResults : 0);
        GreatLabel.text = stats.NumberOfGreatResults.ToString();
        GoodLabel.text = stats.NumberOfGoodResults.ToString();
        OkLabel.text = stats.NumberOfOkResults.ToString();
        MehLabel.text = stats.NumberOfBadResults.ToString();

        // Exactly one of the success and fail labels is active.
        SuccessLabel.gameObject.SetActive(stats.Completed);
        FailLabel.gameObject.SetActive(!stats.Completed);

        string description = stats.Completed ? "Your Nexus survived" : "Your Nexus is destroyed";
        DescriptionLabel.text = description;
    }
}
