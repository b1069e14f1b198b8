/*
 * Static client for the weekly challenge endpoints: one challenge by id, a page of challenges, and
 * the song ranks for a challenge. Each request carries the current instrument as a query
 * parameter, runs on its own RestService, and reports through a callback that receives null when
 * the request fails. The response classes below are the deserialized JSON bodies.
 */
using System.Collections.Generic;
using BestHTTP.JSON;
using Newtonsoft.Json;
using UnityEngine;
using BestHTTP;
using P31RestKit;

namespace PrivarenAPI
{
    public static class WeeklyChallenges
    {
        private static RestService weeklyChallengeService = new RestService();
        private static RestService weeklyChallengeListService = new RestService();
        private static RestService weeklyChallengeRanksService = new RestService();

        public static void Get(string id, System.Action<WeeklyChallenge> callback)
        {
            var req = new PrivarenAPI.Endpoint("/weeklyChallenge/{id}");
            // A null id falls back to "current", the same word the current challenge page passes.
            req.AddUrlSegment("id", id ?? "current");
            req.AddQueryParameter("instrument", InstrumentEx.ApiString(ProfileManager.CurrentInstrument));

            weeklyChallengeService.Execute<WeeklyChallengeResponse>(req, response => OnGetChallengeFinished(response, callback));
        }

        private static void OnGetChallengeFinished(RestResult<WeeklyChallengeResponse> response, System.Action<WeeklyChallenge> callback)
        {
            // Not found is reported as a new, default challenge instead of null, so callers treat
            // it as a loaded result rather than a failure; what they show then depends on that
            // object's Songs.
            if (response.Status == 404)
            {
                callback(new WeeklyChallenge());
                return;
            }
            if (!response.IsSuccess)
            {
                Debug.LogError("Could not get weekly challenge: " + response);
                callback(null);
                return;
            }

            var challenge = response.Data.Challenge;
            // Songs come in a separate list beside the challenge and are attached to it here
            // before the callback.
            challenge.Songs = response.Data.Songs;
            callback(response.Data.Challenge);
        }

        public static void Get(int skip, int count, System.Action<List<WeeklyChallenge>> callback)
        {
            var req = new PrivarenAPI.Endpoint("/weeklyChallenge");
            req.AddQueryParameter("instrument", InstrumentEx.ApiString(ProfileManager.CurrentInstrument));
            // Paging: skip 20 with count 10 asks for the third group of ten.
            req.AddQueryParameter("skip", skip);
            req.AddQueryParameter("count", count);

            weeklyChallengeListService.Execute<WeeklyChallengeListResponse>(req, response => OnGetChallengesFinished(response, callback));
        }

        private static void OnGetChallengesFinished(RestResult<WeeklyChallengeListResponse> response, System.Action<List<WeeklyChallenge>> callback)
        {
            if (!response.IsSuccess)
            {
                Debug.LogError("Could not get weekly challenges: " + response);
                callback(null);
                return;
            }
            callback(response.Data.Challenges);
        }

        public static void GetRanks(string id, System.Action<List<Ranks>> callback)
        {
            // Ranks are requested with POST, and the id goes into the path as in the single
            // challenge request.
            var req = new PrivarenAPI.Endpoint("/weeklyChallenge/{id}/ranks", HTTPMethods.Post);
            req.AddUrlSegment("id", id);
            req.AddQueryParameter("instrument", InstrumentEx.ApiString(ProfileManager.CurrentInstrument));

            weeklyChallengeRanksService.Execute<RanksResponse>(req, response => OnGetRanksFinished(response, callback));
        }

        private static void OnGetRanksFinished(RestResult<RanksResponse> response, System.Action<List<Ranks>> callback)
        {
            if (!response.IsSuccess)
            {
                Debug.LogError("Could not get weekly challenge ranks: " + response);
                callback(null);
                return;
            }
            callback(response.Data.Rank);
        }

        public class WeeklyChallengeResponse
        {
            public WeeklyChallenge Challenge { get; set; }
            public List<WeeklyChallengeSong> Songs { get; set; }
        }

        public class WeeklyChallengeListResponse
        {
            public List<WeeklyChallenge> Challenges { get; set; }
        }

        public class RanksResponse
        {
            public List<Ranks> Rank { get; set; }
        }

        public class Ranks
        {
            /// <summary>
            /// Maps the JSON key song_id; the other properties bind by name.
            /// </summary>
            [JsonProperty("song_id")]
            public string SongID { get; set; }
            public int Rank { get; set; }
        }
    }
}
