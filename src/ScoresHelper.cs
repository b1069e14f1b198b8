/*
 * Static helpers that post play scores and practice-mode statistics to the scores API, and that
 * fetch the player's highscore or a list of scores. Highscore requests go through a shared request
 * queue, while the others execute directly. Each fetched highscore is also stored in
 * LastHighscore.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using JsonFx.Json;
using RSG;
using Privaren;
using BestHTTP;
using UnityEngine;

using UniRx;
using Privaren.Networking;

public static class ScoresHelper
{
	static ApiRequestQueue requestExecutor = new ApiRequestQueue();

	public static int LastHighscore { get; private set; }

	/// <summary>
	/// Send highscores to the API
	/// </summary>
	public static void SendScores(List<AbstractSongPlayInformation> scores)
	{
		// Empty lists send nothing; scores are also skipped in development mode.
		if (scores.Count == 0)
		{
			return;
		}

		if (PrivarenSettings.DevelopmentMode)
		{
			return;
		}

		var request = new ApiRequest("/scores/new", HTTPMethods.Post, null, true);
		request.AddParameter("scores", scores);
		request.Execute();
	}

	public static void SendPracticeModeStatistics(List<PracticeModeStatisticsEntry> statistics)
	{
		if (statistics.Count == 0)
		{
			return;
		}

		var request = new ApiRequest("/scores/practicemode_statistics", HTTPMethods.Post, null, true);
		request.AddParameter("practicemode_statistics", statistics);
		request.Execute();
	}

	class HighscoreEntry
	{
		public int Highscore { get; set; }  // field named Highscore is required by PrivarenAPI.
	}

	public static void FetchHighscore(string songId, int? songPartId, Action<int> callback)
	{
		var request = new ApiRequest("/scores/high/me", HTTPMethods.Post, null, false);
		request.AddParameter("songId", songId);
		// A null part id sends null instead of a one-element array.
		request.AddParameter("songPartIds", songPartId != null ? new[] { (int)songPartId } : null);
		requestExecutor.Execute<List<HighscoreEntry>>(request, (response) => OnHighscoreFetched(response, callback));
	}

	/// <summary>
	/// A failed request or an empty list yields 0, and only the first entry is used. LastHighscore
	/// is updated before the callback in every case.
	/// </summary>
	static void OnHighscoreFetched(ApiResponse<List<HighscoreEntry>> response, Action<int> callback)
	{
		int highScore;
		if (!response.IsSuccess)
		{
			UnityEngine.Debug.LogError("Failed to fetch highscore for song: " + response);
			highScore = 0;
		}
		else if (response.Data.Count < 1)
		{
			highScore = 0;
		}
		else
		{
			highScore = response.Data[0].Highscore;
		}

		LastHighscore = highScore;
		callback(highScore);
	}

	public static void FetchScores(string songId, int[] songPartIds, int limit, Action<List<AbstractSongPlayInformation>> callback)
	{
		var request = new ApiRequest("/scores", HTTPMethods.Post, null, true);
		request.AddParameter("songId", songId);
		request.AddParameter("songPartIds", songPartIds);
		request.AddParameter("limit", (limit));
		// The callback receives response.Data directly.
		request.Execute<List<AbstractSongPlayInformation>>((response) => callback(response.Data));
	}
}
