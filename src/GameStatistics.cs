using UnityEngine;

/// <summary>
/// The player's play statistics kept on this device: a running total for each category (the
/// seconds played, the chords played right), added to after each play.
/// </summary>
public static class GameStatistics
{
	public enum StatisticsLocalCategory
	{
		Time,
		Chords
	}

	private const string KeyPrefix = "LocalStatistic_";

	public static void AddLocalStatistic(StatisticsLocalCategory category, int amount)
	{
		string key = KeyPrefix + category;
		PlayerPrefs.SetInt(key, PlayerPrefs.GetInt(key, 0) + amount);
	}
}
