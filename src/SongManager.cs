/*
 * Static helpers that build song-related API requests and hand the decoded reply to a
 * caller-supplied callback. The three search methods share PrepareAddOnlineSongRequestStaticData
 * for paging and filter parameters, send through one shared request queue, and route every reply
 * through HandlePublicSongSearchResult. The single-song, favorites, onboarding and count lookups
 * execute their request directly and unwrap one property of their response type. On failure each
 * method logs an error and passes null, or 0 for the count, so callers must handle those values.
 * The nested classes are the shapes the JSON replies are read into.
 */
using System.Collections.Generic;
using JsonFx.Json;
using System;
using UnityEngine;
using System.Linq;
using BestHTTP;
using PrivarenLib.ContentLibrary;
using Exercises;
using MusicEvaluationBytecode;
using LowLevelResources;
using Analysis;
using UniRx;
using Newtonsoft.Json;
using Audio.Decode;

public static class SongManager
{
	/// <summary>
	/// One static queue instance shared by all three search methods; the other lookups bypass it.
	/// </summary>
	private static ApiRequestQueue apiRequestQueue = new ApiRequestQueue();

	public static void SearchOnlineSongs(string a_searchPhrase, int skip, int fetchSize, int a_minLevel,
		int a_maxLevel, Action<OnlineSongData> a_callback, int? a_averageRatingFilter = null, bool hasAudio = false,
		bool hasVideo = false, bool hasStreamingContent = false)
	{
		ApiRequest request =
			new ApiRequest("/songs/filter/search", HTTPMethods.Get, null, false);

		PrepareAddOnlineSongRequestStaticData(request, a_searchPhrase, skip, fetchSize, a_minLevel, a_maxLevel,
			a_averageRatingFilter, hasAudio, hasVideo, hasStreamingContent);
		// Only the general search asks for collections, so only its OnlineSongData reply can be
		// expected to fill Collections; the weekly and syllabus searches omit this value.
		request.AddValue("collection_count", 4);

		apiRequestQueue.Execute<OnlineSongData>(request, (RestRequest<OnlineSongData> result) =>
		{
			SongManager.HandlePublicSongSearchResult(result, a_callback);
		});
	}

	public static void SearchOnlineSongsWeekly(string a_searchPhrase, int skip, int fetchSize, int a_minLevel,
		int a_maxLevel, Action<OnlineSongData> a_callback, int? a_averageRatingFilter = null, bool hasAudio = false,
		bool hasVideo = false, bool hasStreamingContent = false)
	{
		ApiRequest request =
			new ApiRequest("/songs/weekly_challenges/filter/search", HTTPMethods.Get, null, false);

		PrepareAddOnlineSongRequestStaticData(request, a_searchPhrase, skip, fetchSize, a_minLevel, a_maxLevel,
			a_averageRatingFilter, hasAudio, hasVideo, hasStreamingContent);

		apiRequestQueue.Execute<OnlineSongData>(request, (RestRequest<OnlineSongData> result) =>
		{
			SongManager.HandlePublicSongSearchResult(result, a_callback);
		});
	}

	public static void SearchDLCSongs(string a_searchPhrase, int skip, int fetchSize, int a_minLevel, int a_maxLevel,
		Action<OnlineSongData> a_callback, int? a_averageRatingFilter = null, bool hasAudio = false, bool hasVideo = false,
		bool hasStreamingContent = false)
	{
		ApiRequest request =
			new ApiRequest("/songs/syllabus/filter/search", HTTPMethods.Get, null, false);

		PrepareAddOnlineSongRequestStaticData(request, a_searchPhrase, skip, fetchSize, a_minLevel, a_maxLevel,
			a_averageRatingFilter, hasAudio, hasVideo, hasStreamingContent);

		apiRequestQueue.Execute<OnlineSongData>(request, (RestRequest<OnlineSongData> result) =>
		{
			SongManager.HandlePublicSongSearchResult(result, a_callback);
		});
	}

	/// <summary>
	/// Adds a filter only when it narrows the result. For example, min 0 and max 15 send neither
	/// level bound, while min 3 and max 10 send both. Skip and count are sent every time and drive
	/// paging.
	/// </summary>
	private static void PrepareAddOnlineSongRequestStaticData(ApiRequest a_apiRequest, string a_searchPhrase, int skip,
		int fetchSize, int a_minLevel, int a_maxLevel, int? a_averageRatingFilter = null, bool hasAudio = false,
		bool hasVideo = false, bool hasStreamingContent = false)
	{
		a_apiRequest.AddValue("skip", skip);
		a_apiRequest.AddValue("count", fetchSize);

		// The instrument is read from the profile at call time, so switching instruments changes
		// later searches.
		a_apiRequest.AddValue("instrument", ProfileManager.CurrentInstrument.ApiString());

		// A null or empty phrase is not sent; a whitespace-only phrase passes this check and is
		// sent trimmed to an empty string.
		if (!string.IsNullOrEmpty(a_searchPhrase))
		{
			a_apiRequest.AddValue("phrase", a_searchPhrase.Trim());
		}

		if (a_minLevel > 0)
		{
			a_apiRequest.AddValue("min_level", a_minLevel);
		}

		if (a_maxLevel < 15)
		{
			a_apiRequest.AddValue("max_level", a_maxLevel);
		}

		if (a_averageRatingFilter.HasValue)
		{
			// The integer rating is sent as a float value.
			a_apiRequest.AddValue("average_rating", (float) a_averageRatingFilter.Value);
		}

		if (hasAudio)
		{
			a_apiRequest.AddValue("only_audio", true);
		}

		if (hasVideo)
		{
			a_apiRequest.AddValue("only_video", true);
		}

		if (hasStreamingContent)
		{
			// Streaming content is requested by sending TrackType.Import's integer value as a
			// string under "types".
			a_apiRequest.AddValue("types", ((int) TrackType.Import).ToString());
		}
	}

	/// <summary>
	/// Common completion for the searches: a failed request logs the result and calls back with
	/// null; a successful one passes the decoded data through unchanged.
	/// </summary>
	private static void HandlePublicSongSearchResult(RestRequest<OnlineSongData> a_result, Action<OnlineSongData> a_callback)
	{
		if (!a_result.IsSuccess)
		{
			Debug.LogError("Could not get online songs: " + a_result);
			a_callback(null);
			return;
		}

		a_callback(a_result.Data);
	}

	/// <summary>
	/// The id is substituted into the {id} placeholder of the path, and the request is sent as a
	/// POST, not a GET.
	/// </summary>
	public static void GetSong(string problem_id, Action<Song> a_callback)
	{
		ApiRequest request =
			new ApiRequest("/songs/{id}", HTTPMethods.Post, null, false);
		request.AddPath("id", problem_id);

		request.Execute(delegate(RestRequest<Song> result)
		{
			if (!result.IsSuccess)
			{
				Debug.LogError("Could not get single song: " + result);
				a_callback(null);
				return;
			}

			a_callback(result.Data);
		});
	}

	public static void GetFavoriteSongIds(Action<List<string>> a_callback)
	{
		ApiRequest request =
			new ApiRequest("/songs/filter/favorite/ids", HTTPMethods.Post, null, true);

		request.Execute(delegate(RestRequest<UserFavorites> result)
		{
			if (!result.IsSuccess)
			{
				Debug.LogError("Could not get user favorite songs: " + result);
				a_callback(null);
				return;
			}

			// Only the list of song ids inside the favorites wrapper reaches the caller.
			a_callback(result.Data.Songs);
		});
	}

	public static void GetOnboardingSong(string a_songCategory, int trackLevel, Action<Song> a_callback)
	{
		ApiRequest request = new ApiRequest("/songs/onboarding", HTTPMethods.Get, null, true);
		request.AddValue("instrument", ProfileManager.CurrentInstrument.ApiString());
		request.AddValue("category", a_songCategory);
		request.AddValue("level", trackLevel);
		
		request.Execute(delegate(RestRequest<OnboardingSongData> a_result)
		{
			if (!a_result.IsSuccess)
			{
				Debug.LogError("Could not get onboarding song: " + a_result);
				a_callback(null);
				return;
			}

			a_callback(a_result.Data.Song);
		});
	}

	public static void GetPublicSongCount(Action<int> a_callback)
	{
		ApiRequest request = new ApiRequest("/songs/count", HTTPMethods.Get, null, true);
		request.AddValue("instrument", ProfileManager.CurrentInstrument.ApiString());

		request.Execute(delegate(RestRequest<PublicSongCountResponse> a_result)
		{
			if (!a_result.IsSuccess)
			{
				Debug.LogError("Could not get public song count on instrument: " + a_result);
				// A failure reports 0, which the callback cannot tell apart from a real count of
				// zero.
				a_callback(0);
				return;
			}

			a_callback(a_result.Data.Count);
		});
	}

	public class PublicSongCountResponse
	{
		public PublicSongCountResponse() { }
		
		public int Count { get; set; }
	}

	public class OnlineSongData
	{
		public OnlineSongData()
		{
		}

		public List<Song> Songs { get; set; }
		/// <summary>
		/// These two properties map from the snake_case JSON keys next_skip and total_count.
		/// </summary>
		[JsonProperty("next_skip")] public int NextSkip { get; set; }
		[JsonProperty("total_count")] public int TotalCount { get; set; } 
		public CollectionsOnlineModel.CollectionData Collections { get; set; }
	}
	
	public class UserFavorites
	{
		public UserFavorites() { }
		
		public List<string> Songs { get; set; }
	}
	
	public class OnboardingSongData
	{
		public OnboardingSongData() { }
		
		public Song Song { get; set; }
	}
}
