/*
 * Fills the find-note end panel from the current level on the FindNoteMenuPage singleton. Streak
 * and hit counts go to the statistics widget, and the feedback text reports how many notes were
 * found.
 */
using UnityEngine;
using UnityEngine.UI;

public class FindNoteEndContent : MonoBehaviour
{
    public Text FeedbackText;
    public FindNoteStatistics Statistics;

    public void Initialize(MinigameTask task)
    {
        FeedbackText.text = string.Empty;
        PopulateContent();
    }

    private void PopulateContent()
    {
        var instance = MenuPage<FindNoteMenuPage>.Instance;
        var stats = instance.Level.Statistics;
        Statistics.UpdateValues(stats.MaxStreak, stats.PerfectCount, stats.CorrectCount, stats.LateCount, stats.WrongCount);

        // Only an exact match counts as complete, so any other count, even one above the total,
        // gets the retry message.
        if (instance.Level.NotesFound == instance.Level.TotalNotesNeeded)
        {
            FeedbackText.text = "Found all " + instance.Level.TotalNotesNeeded + " notes! Good job!";
        }
        else
        {
            FeedbackText.text = "Found " + instance.Level.NotesFound + " out of " + instance.Level.TotalNotesNeeded + " notes. Try Again!";
        }
    }
    
}
