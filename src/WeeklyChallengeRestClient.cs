/*
 * Wraps three weekly challenge endpoints: one challenge by id, a list, and per-song ranks. Each
 * request sends the current instrument and runs on its own static RestClient. Results come back
 * through a callback that gets null on failure. The nested classes mirror the JSON envelopes.
 * Because one of them is also named WeeklyChallenge, the model type is written as
 * global::WeeklyChallenge.
 */
using BestHTTP;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

public static class WeeklyChallengeRestClient
{
    static RestClient restClient = new RestClient();
    static RestClient challengesRestClient = new RestClient();
    static RestClient ranksRestClient = new RestClient();

    public static void GetWeeklyChallenge(string id, Action<global::WeeklyChallenge> callback)
    {
        RestRequest request = new RestRequest("/weeklyChallenge/{id}", HTTPMethods.Get);
        request.AddUrlSegment("id", id ?? "current");
        request.AddParameter("instrument", InstrumentEx.ApiString(ProfileManager.CurrentInstrument));

        restClient.Execute<WeeklyChallenge>(request, (response) => { OnWeeklyChallengeReceived(response, callback); });
    }

    static void OnWeeklyChallengeReceived(RestResponse<WeeklyChallenge> response, Action<global::WeeklyChallenge> callback)
    {
        // A 404 yields an empty challenge object rather than null, so callers can tell "no
        // challenge" apart from a failed request, which yields null.
        if (response.Status == 404)
        {
            callback(new global::WeeklyChallenge());
            return;
        }

        if (!response.IsSuccess)
        {
            response.LogError("Could not get weekly challenge");
            // Each handler logs the failure before handing null to the callback, so every callback
            // must accept null.
            callback(null);
            return;
        }

        // Songs arrive beside the challenge in the envelope, so they are copied onto the challenge
        // before it is passed on.
        response.Data.Challenge.Songs = response.Data.Songs;
        callback(response.Data.Challenge);
    }

    public class WeeklyChallenge
    {
        public global::WeeklyChallenge Challenge { get; set; }
        public List<Song> Songs { get; set; }
    }

    public static void GetWeeklyChallenges(int skip, int count, Action<List<global::WeeklyChallenge>> callback)
    {
        RestRequest request = new RestRequest("/weeklyChallenge", HTTPMethods.Get);
        request.AddParameter("instrument", InstrumentEx.ApiString(ProfileManager.CurrentInstrument));
        request.AddParameter("skip", skip);
        request.AddParameter("count", count);

        challengesRestClient.Execute<WeeklyChallenges>(request, (response) => { OnWeeklyChallengesReceived(response, callback); });
    }

    static void OnWeeklyChallengesReceived(RestResponse<WeeklyChallenges> response, Action<List<global::WeeklyChallenge>> callback)
    {
        if (!response.IsSuccess)
        {
            response.LogError("Could not get weekly challenges");
            callback(null);
            return;
        }
        
        callback(response.Data.Challenges);
    }

    public class WeeklyChallenges
    {
        public List<global::WeeklyChallenge> Challenges { get; set; }
    }
    
    public static void GetWeeklyChallengeRanks(string id, Action<List<ChallengeRank>> callback)
    {
        // This endpoint uses POST, unlike the two GET requests above.
        RestRequest request = new RestRequest("/weeklyChallenge/{id}/ranks", HTTPMethods.Post);
        request.AddUrlSegment("id", id);
        request.AddParameter("instrument", InstrumentEx.ApiString(ProfileManager.CurrentInstrument));
        
        ranksRestClient.Execute<Ranks>(request, (response) => { OnRanksReceived(response, callback); });
    }

    static void OnRanksReceived(RestResponse<Ranks> response, Action<List<ChallengeRank>> callback)
    {
        if (!response.IsSuccess)
        {
            response.LogError("Could not get weekly challenge ranks");
            callback(null);
            return;
        }
        
        callback(response.Data.Rank);
    }

    public class Ranks
    {
        public List<ChallengeRank> Rank { get; set; }
    }

    /// <summary>
    /// One entry per song. song_id and players_count are mapped explicitly, while Rank relies on
    /// Json.NET's default name matching.
    /// </summary>
    public class ChallengeRank
    {
        [JsonProperty("song_id")]
        public string SongID { get; set; }
        public int Rank { get; set; }
        [JsonProperty("players_count")]
        public int PlayersCount { get; set; }
    }
}
