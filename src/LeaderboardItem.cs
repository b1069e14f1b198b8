/*
 * Leaderboard entry read from JSON, where the "uid" field fills UserId.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;


public class LeaderboardItem
{
	[JsonProperty("uid")]
	public string UserId { get; set; }
	
	public int Highscore { get; set; }
}
