using System;
using UnityEngine;

/// <summary>
/// The player's best minigame scores, one per task, kept on this device.
/// </summary>
public static class Progress
{
    private const string MinigameScoreKeyPrefix = "MinigameScore_";

    /// <summary>
    /// Hands the task's best score so far (0 when none was set) to onLoaded. The scores live on this
    /// device, so there is nothing to fetch again and forceReload changes nothing.
    /// </summary>
    public static void LoadMinigameScore(Task task, Action<int> onLoaded, bool forceReload)
    {
        int score = PlayerPrefs.GetInt(MinigameScoreKey(task), 0);
        if (onLoaded != null)
        {
            onLoaded(score);
        }
    }

    public static void SetMinigameScore(Task task, int score)
    {
        PlayerPrefs.SetInt(MinigameScoreKey(task), score);
        PlayerPrefs.Save();
    }

    private static string MinigameScoreKey(Task task)
    {
        return MinigameScoreKeyPrefix + task.RateableId;
    }
}
