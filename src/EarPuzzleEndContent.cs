/*
 * Shows ear-puzzle progress on the end screen, reading the levels and the completed count from the
 * EarPuzzleMenuPage singleton. Clicking a level replays it through the end menu page.
 */
using UnityEngine;
using UnityEngine.UI;

public class EarPuzzleEndContent : MonoBehaviour
{
    public Text FeedbackText;
    public EarPuzzleLevelBar LevelBar;

    public void Initialize(MinigameTask task)
    {
        LevelBar.Initialize(MenuPage<EarPuzzleMenuPage>.Instance.PuzzleLevels, OnLevelCLicked, false);

        FeedbackText.text = "Completed " + MenuPage<EarPuzzleMenuPage>.Instance.CompletedLevelCount + " out of " + 
            MenuPage<EarPuzzleMenuPage>.Instance.PuzzleLevels.Count + " Puzzles!";
    }

    public void OnLevelCLicked(int level)
    {
        MenuPage<MinigameEndMenuPage>.Instance.Replay(level);
    }
}
