using UnityEngine;

/// <summary>
/// Decides when the app asks the player to rate it; made by the start sequence under the start
/// object. An end page calls CalculateShouldBeShown when it opens and ShouldBeShown when it closes;
/// the rate page marks the gate completed (never asked again) or aborted (not asked again in this
/// run).
/// </summary>
public class RateGate : SingletonBehaviour<RateGate>
{
    const string CompletedKey = "RateGateCompleted";

    static bool shouldBeShown;
    static bool abortedThisRun;

    public static bool IsCompleted
    {
        get { return PlayerPrefs.GetInt(CompletedKey, 0) == 1; }
    }

    /// <summary>
    /// Takes the decision now; it is read later by ShouldBeShown. Without a gate object, after a
    /// completed rating or after the player closed the gate in this run, it is not shown.
    /// </summary>
    public static void CalculateShouldBeShown()
    {
        shouldBeShown = Instance != null && !IsCompleted && !abortedThisRun;
    }

    /// <summary>
    /// The decision taken by the last CalculateShouldBeShown; it is used once.
    /// </summary>
    public static bool ShouldBeShown()
    {
        var result = shouldBeShown;
        shouldBeShown = false;
        return result;
    }

    /// <summary>What the rate page shows for a score: the title and text, and whether it leads to the
    /// store rating (else to written feedback). Set on the gate object; a score without an entry uses the
    /// page's defaults.</summary>
    [System.Serializable]
    public class StarSettings
    {
        public int Stars;
        public bool GoesToRating;
        public string Title;
        public string Text;
    }

    [SerializeField]
    private StarSettings[] starSettings = new StarSettings[0];

    /// <summary>The settings for the given score, or null when none are set for it.</summary>
    public StarSettings GetStarSettings(int stars)
    {
        return System.Array.Find(starSettings, settings => settings != null && settings.Stars == stars);
    }

    public void MarkAsAborted()
    {
        abortedThisRun = true;
    }

    public void MarkAsCompleted()
    {
        PlayerPrefs.SetInt(CompletedKey, 1);
        PlayerPrefs.Save();
    }
}
