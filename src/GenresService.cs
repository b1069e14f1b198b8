/*
 * Fetches the genre list for an instrument from the API and gives the parsed response to a
 * caller's callback, or null if the request failed. GetGenres builds a GET request on a new queue,
 * and HandleResponse picks which of these two results to pass on.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using Newtonsoft.Json;

public static class GenresService
{
	public static void GetGenres(Instrument instrument, Action<GenresResponse> onComplete)
	{
		ApiRequestQueue client = new ApiRequestQueue();
		ApiRequest request = new ApiRequest("/genres/" + instrument.ApiString(), HTTPMethods.Get, null, false);
		client.Execute<GenresResponse>(request, response => HandleResponse(response, onComplete));
	}

	private static void HandleResponse(ApiResponse<GenresResponse> response, Action<GenresResponse> onComplete)
	{
		if (!response.IsSuccess)
		{
			response.LogIfNoOcurred("Could not get genres");
			// Callers must check for null, which stands for the failed request.
			onComplete(null);
		}
		else
		{
			onComplete(response.Data);
		}
	}

	public class GenreEntry
	{
		public Genre Genre;

		public string Title;

		public string Artist;

		[JsonProperty("audio_url")]
		public string AudioUrl;

		[JsonProperty("image_url")]
		public string ImageUrl;
	}

	public class GenresResponse
	{
		public List<GenreEntry> Genres;
	}
}
