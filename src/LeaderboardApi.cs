/*
 * Fetches a song's leaderboard from a REST endpoint and hands the entries to a callback supplied
 * by the caller. GetHighscores fills the URL path with the song id and the lowercased type name,
 * adds limit, wc and an optional part query parameter, and runs the request through one shared
 * executor. OnHighscoresReceived then passes on the deserialized list, or logs the response and
 * passes null.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using UnityEngine;

public static class LeaderboardApi
{
	private static HttpJsonExecutor restClient = new HttpJsonExecutor();

	public static void GetHighscores(SongData level, LeaderboardType type, 
                                     bool wc, int? part, 
                                     int limit, Action<List<LeaderboardApi.HighscoreEntry>> callback)
	{
		ApiRequest request = new ApiRequest("/scores/{songID}/{type}", HTTPMethods.Get, null, false);
		request.AddUrlSegment("songID", level.SongId);
		request.AddUrlSegment("type", type.ToString().ToLower());
		request.AddParameter("limit", (object) limit);
		request.AddParameter("wc", (object) wc);
		// A null part leaves the parameter out of the query entirely.
		if (part.HasValue) 
		{
			request.AddParameter("part", (object) part.Value);
		}
		restClient.Execute<LeaderboardApi.HighscoreList>(request, new Action<RestResponse<LeaderboardApi.HighscoreList>>(delegate (RestResponse<LeaderboardApi.HighscoreList> response)
			                                                                              {
			LeaderboardApi.OnHighscoresReceived(response, callback);
		                                                                              }));
	}

	private static void OnHighscoresReceived(RestResponse<LeaderboardApi.HighscoreList> response, Action<List<LeaderboardApi.HighscoreEntry>> callback)
	{
		if (!response.IsSuccess)
		{
			Debug.LogError("Could not get leaderboard: " + response);
			// Callers must handle null, which marks a failed request here.
			callback (null);
			return;
		}
		callback (response.Data.Highscores);
	}

	public class HighscoreEntry
	{
		public int Rank { get; set; }

		public int Score { get; set; }

		public FriendProfile User { get; set; }
	}

	public class HighscoreList
	{
		public List<LeaderboardApi.HighscoreEntry> Highscores { get; set; }
	}
}
