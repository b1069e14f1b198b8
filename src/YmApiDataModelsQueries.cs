/*
 * Builds API requests for song search, single songs, favorites, onboarding songs, public song
 * counts and video search, and turns each response into a callback. Search and SearchVideos go
 * through one shared ApiRequestQueue; the rest execute their request directly. On failure most of
 * them log a warning, and all but the video search hand the callback null or 0, so callers must
 * handle an empty result.
 */
using System;
using System.Collections.Generic;
using Analysis;
using BestHTTP;
using Networking;
using Newtonsoft.Json;

public static class YmApiDataModelsQueries
{
    /// <summary>
    /// Shared by Search and SearchVideos, so their requests run through the same queue.
    /// </summary>
    private static ApiRequestQueue GetQueriesController = new ApiRequestQueue();

    // ALL SONGS

    public class AllSongsResponse
    {
        public List<Song> Songs { get; set; }
        public CollectionsApi.CollectionSearchResults Collections { get; set; }
        /// <summary>
        /// Skip value for the next page; pass it back as skip to continue paging.
        /// </summary>
        [JsonProperty("next_skip")]
        public int NextSkip { get; set; }
        [JsonProperty("total_count")]
        public int TotalCount { get; set; }
    }

    /// <summary>
    /// The phrase is trimmed and sent only when it is non-empty, so an empty query still searches
    /// by instrument and filters. Up to four collections are requested with each page of songs.
    /// </summary>
    public static void Search(string query, int skip, int count, Action<AllSongsResponse> callback, Dictionary<string, object> filters)
    {
        var request = new ApiRequest("/content/filter/search", HTTPMethods.Post);
        request.AddParameter("skip", skip);
        request.AddParameter("count", count);
        request.AddParameter("instrument", ProfileManager.CurrentInstrument.ApiString());
        if (!string.IsNullOrEmpty(query))
        {
            request.AddParameter("phrase", query.Trim());
        }

        request.AddParameter("collection_count", 4);
        request.AddParameter("filters", filters);

        GetQueriesController.Execute<AllSongsResponse>(request, r => OnAllSongsGet(r, callback));
    }

    private static void OnAllSongsGet(ApiResponse<AllSongsResponse> result, Action<AllSongsResponse> callback)
    {
        if (!result.IsSuccess)
        {
            result.LogWarning("Could not get online songs");
            callback(null);
        }
        else
        {
            callback(result.Data);
        }
    }

    // SINGLE SONG

    public static void Song(string songId, Action<Song> callback)
    {
        var request = new ApiRequest("/songs/{id}", HTTPMethods.Post);
        request.AddUrlSegment("id", songId);
        request.Execute<Song>(r =>
        {
            if (!r.IsSuccess)
            {
                callback(null);
            }
            else
            {
                callback(r.Data);
            }
        });
    }

    // USER FAVORITES

    public class FavoriteSongsResponse
    {
        public List<string> Songs { get; set; }
    }

    public static void UserFavorites(Action<List<string>> callback)
    {
        var request = new ApiRequest("/songs/filter/favorite/ids", HTTPMethods.Post, null, true);
        request.Execute<FavoriteSongsResponse>(result => GetUserFavorites(result, callback));
    }

    private static void GetUserFavorites(ApiResponse<FavoriteSongsResponse> songList, Action<List<string>> callback)
    {
        if (!songList.IsSuccess)
        {
            songList.LogWarning("Could not get user favorite songs");
            callback(null);
        }
        else
        {
            // Passes only the list of song ids, not the response wrapper.
            callback(songList.Data.Songs);
        }
    }

    public class OnboardingSongResponse
    {
        public Song Song { get; set; }
    }

    // ONBOARDING SONG

    public static void OnboardingSong(string category, int? level,  Action<Song> callback)
    {
        var request = new ApiRequest("/songs/onboarding", HTTPMethods.Get, null, true);
        request.AddParameter("instrument", ProfileManager.CurrentInstrument.ApiString());
        request.AddParameter("category", category);
        // The level parameter is left out entirely when no level is given.
        if (level.HasValue)
        {
            request.AddParameter("level", level.Value);
        }
        request.Execute<OnboardingSongResponse>(result =>
        {
            if (!result.IsSuccess)
            {
                result.LogWarning("Could not get onboarding song");
                callback(null);
            }
            else
            {
                callback(result.Data.Song);
            }
        });
    }

    public class SongCountResponse
    {
        public int Count { get; set; }
    }

    public static void PublicSongCount(Action<int> callback)
    {
        var request = new ApiRequest("/songs/count", HTTPMethods.Get, null, true);
        request.AddParameter("instrument", ProfileManager.CurrentInstrument.ApiString());
        request.Execute<SongCountResponse>(result =>
        {
            if (!result.IsSuccess)
            {
                result.LogWarning("Could not get public song count on instrument");
                // A failed request reports 0, which callers cannot tell apart from an instrument
                // with no public songs.
                callback(0);
            }
            else
            {
                callback(result.Data.Count);
            }
        });
    }
    
    // Youtube search

    public class YoutubeResponse
    {
        public List<VideoInfo> Items { get; set; }

        [JsonProperty("total_results")]
        public int TotalCount { get; set; }

        [JsonProperty("next_page_token")]
        public string NextPageToken { get; set; }

        [JsonProperty("prev_page_token")]
        public string PreviousPageToken { get; set; }
    }

    /// <summary>
    /// query must not be null, because it is trimmed directly. Pass null for the first page, and
    /// NextPageToken or PreviousPageToken from an earlier response to move between pages.
    /// </summary>
    public static void SearchVideos(string query, int count, string pageToken, Action<YoutubeResponse> callback)
    {
        var request = new ApiRequest("/youtube/data/search", HTTPMethods.Get);
        request.AddParameter("search_string", query.Trim());
        request.AddParameter("count", count);
        request.AddParameter("fill_statistics", false);

        if (pageToken != null)
        {
            request.AddParameter("page_token", pageToken);
        }

        GetQueriesController.Execute<YoutubeResponse>(request, r => OnVideosGet(r, callback));
    }

    private static void OnVideosGet(ApiResponse<YoutubeResponse> result, Action<YoutubeResponse> callback)
    {
        if (!result.IsSuccess)
        {
            result.LogWarning("Could not get videos");
            // Even on failure the callback gets the response's Data rather than an explicit null.
            callback(result.Data);
        }
        else
        {
            callback(result.Data);
        }
    }
}
