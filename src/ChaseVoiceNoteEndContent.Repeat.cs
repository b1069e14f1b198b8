/*
 * Fills the chase-voice-note end panel from ChaseVoiceNoteStatistics. It shows an accuracy circle
 * and a star row only when their values are positive, a sentence on finished exercises, and the
 * counts of perfect, good and skipped steps.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChaseVoiceNoteEndContent : MonoBehaviour
{
    public MinigamesProgressCircleBar AccuracyCircleBar;
    public Text DescriptionLabel;
    public SongStarView StarView;
    public Text PerfectAmountLabel;
    public Text GoodAmountLabel;
    public Text SkippedAmountLabel;

    public void Initialize(MinigameTask task, ChaseVoiceNoteStatistics stats)
    {
        bool showAccuracyCircleBar = stats.Accuracy > 0;
        AccuracyCircleBar.gameObject.SetActive(showAccuracyCircleBar);
        if (showAccuracyCircleBar)
        {
            AccuracyCircleBar.SetValue(stats.Accuracy);
        }

        bool showStarView = stats.Stars > 0;
        StarView.gameObject.SetActive(showStarView);
        if (showStarView)
        {
            StarView.SetStars(stats.Stars, true, 1f);
        }

        string description = string.Empty;
        
        // Completion is judged by completed steps against the length of StepStats, so the total
        // comes from the per-step array rather than a separate count.
        if (stats.NumberOfCompletedSteps >= stats.StepStats.Length)
        {
            description = "Finished all " + stats.NumberOfCompletedSteps + " exercises! Good job!";
        }
        else
        {
            description = "Finished " + stats.NumberOfCompletedSteps + " of " + stats.StepStats.Length + " exercises!";
            // When not every step is finished, the retry hint is added only if Completion is below
            // 1.
            if (stats.Completion < 1){
                description += "\nTry again!";
            }
        }

        DescriptionLabel.text = description;
        PerfectAmountLabel.text = stats.NumberOfPerfectSteps.ToString();
        GoodAmountLabel.text = stats.NumberOfGoodSteps.ToString();
        SkippedAmountLabel.text = stats.NumberOfSkippedSteps.ToString();
    }
}
