/*
 * Two minigame end-screen content panels, one for the ear puzzle and one for find-note. Each is
 * initialized with the finished task and shown or hidden with Show. Both read their figures from
 * the matching menu page singleton rather than from the task.
 */
using UnityEngine;
using UnityEngine.UI;

public class EarPuzzleEndContent : MonoBehaviour
{
    public Text FeedbackText;
    public EarPuzzleLevelBar LevelBar;

    public void Initialize(MinigameTask task)
    {
        // Clicking a level in the bar sends that level index to the end page's Replay.
        LevelBar.Initialize(MenuPage<EarPuzzleMenuPage>.Instance.PuzzleLevels, OnLevelCLicked, false);
        FeedbackText.text = "Completed " + MenuPage<EarPuzzleMenuPage>.Instance.CompletedLevelCount + " out of " + MenuPage<EarPuzzleMenuPage>.Instance.PuzzleLevels.Count + " Puzzles!";
    }

    public void Show(bool show)
    {
        gameObject.SetActive(show);
    }

    public void OnLevelCLicked(int levelClicked)
    {
        MenuPage<MinigameEndMenuPage>.Instance.Replay(levelClicked);
    }
}

public class FindNoteEndContent : MonoBehaviour
{
    public Text FeedbackText;
    public FindNoteStatistics Statistics;

    public void Initialize(MinigameTask task)
    {
        FeedbackText.text = string.Empty;
    }

    public void Show(bool show)
    {
        gameObject.SetActive(show);

        // Statistics are read only when the panel is shown, so they reflect the level as it stands
        // then.
        if (show)
        {
            PopulateContent();
        }
    }

    private void PopulateContent()
    {
        var page = MenuPage<FindNoteMenuPage>.Instance;

        var levelStatistics = page.Level.Statistics;
        Statistics.UpdateValues(levelStatistics.MaxStreak, levelStatistics.PerfectCount, levelStatistics.CorrectCount,
                                levelStatistics.LateCount, levelStatistics.WrongCount);

        // For example, 8 of 8 notes gives the success text, and 5 of 8 gives the retry text.
        if (page.Level.NotesFound == page.Level.TotalNotesNeeded)
        {
            FeedbackText.text = "Found all " + page.Level.TotalNotesNeeded + " notes! Good job!";
        }
        else
        {
            FeedbackText.text = "Found " + page.Level.NotesFound + " out of " + page.Level.TotalNotesNeeded + " notes. Try Again!";
        }
    }
}
