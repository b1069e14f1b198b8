/*
 * Fetches the genre list for an instrument with a GET to /genres/ plus its API string. The parsed
 * GenresResponse, or null on failure, goes to the caller's callback.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using Newtonsoft.Json;

public static class SongfinityResources {

    public static void LoadGenres(Instrument instrument, Action<GenresResponse> onComplete) {
        RestClient _restClient = new RestClient();
        var request = new RestRequest("/genres/" + instrument.ApiString(), HTTPMethods.Get, null, false);
     
        _restClient.Execute<GenresResponse>(request, (genresResponse) => {
             SongfinityRequestCompleted(genresResponse, onComplete);
        });
    }

    private static void SongfinityRequestCompleted(RestResponse<GenresResponse> genresResponse, Action<GenresResponse> onComplete) {
        // On failure the error is logged and the callback still runs with null, so callers must
        // handle a null response.
        if (!genresResponse.IsSuccess) {
            genresResponse.LogError("Could not get genres");
            onComplete(null);
            return;
        }

        onComplete(genresResponse.Data);
    }

    public class GenreSample {
        public Genre Genre;
        public string Title;
        public string Artist;

        /// <summary>
        /// JSON snake_case keys map onto these fields.
        /// </summary>
        [JsonProperty("audio_url")]
        public string AudioUrl;

        [JsonProperty("image_url")]
        public string ImageUrl;
    }

    public class GenresResponse {
        public List<GenreSample> Genres;
    }
}
