/*
 * Fills the voice-note chase end screen from a step evaluation. The accuracy ring and the star
 * view are each hidden unless their value is above zero. The description compares completed steps
 * with the number of step entries, and the perfect, good and skipped step counts go to their
 * labels.
 */
using UnityEngine;
using UnityEngine.UI;
using Privaren.Models;

public class ChaseVoiceNoteEndContent : MonoBehaviour
{
    public MinigamesProgressCircleBar AccuracyCircleBar;
    public Text DescriptionLabel;
    public SongStarView StarView;
    public Text PerfectAmountLabel;
    public Text GoodAmountLabel;
    public Text SkippedAmountLabel;

    public void Initialize(Task task, TrainingStepEvaluation data)
    {
        // An accuracy of exactly 0 hides the ring rather than drawing an empty one.
        var showAccuracy = data.Accuracy > 0f;
        AccuracyCircleBar.gameObject.SetActive(showAccuracy);
        if (showAccuracy)
            AccuracyCircleBar.SetValue(data.Accuracy);

        var showStars = data.Stars > 0;
        StarView.gameObject.SetActive(showStars);
        if (showStars)
            StarView.SetStars(data.Stars);

        var description = string.Empty;
        // Uses >= so that a completed count above the number of StepStats entries still takes the
        // "all finished" branch.
        if (data.NumberOfCompletedSteps >= data.StepStats.Length)
            description = "Finished all " + data.NumberOfCompletedSteps + " exercises! Good job!";
        else
        {
            description = "Finished " + data.NumberOfCompletedSteps + " of " + data.StepStats.Length + " exercises!";
            // Even when not every step was finished, the retry hint is left out if Completion has
            // reached 1.
            if (data.Completion < 1f)
                description += "\nTry again!";
        }
        DescriptionLabel.text = description;

        PerfectAmountLabel.text = data.NumberOfPerfectSteps.ToString();
        GoodAmountLabel.text = data.NumberOfGoodSteps.ToString();
        SkippedAmountLabel.text = data.NumberOfSkippedSteps.ToString();
    }
}
