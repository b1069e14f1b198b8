/*
 * A static wrapper over the friends API. Listing and searching both POST skip, limit and the
 * current instrument's syllabus, and both route through GetFriendsFinished, which turns any
 * failure into a null callback. ToggleFollow posts follow or unfollow, flips the local flag at
 * once, records an analytics event, and raises FriendToggled only after the server reports
 * success.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using UnityEngine;
using Newtonsoft.Json;

public static class FriendManager
{
    public class GetFriendResult
    {
        public List<FriendData> Profiles { get; set; }
        /// <summary>
        /// Page cursor from the server, which list views use as the next skip value.
        /// </summary>
        [JsonProperty("next_skip")]
        public int NextSkip { get; set; }
    }

    public static event Action FriendToggled;

    static ApiClient api = new ApiClient();

    public static void GetFriendsAsync(FriendListType friendType, int skip, int limit, Action<GetFriendResult> onFinished)
    {
        var request = new ApiRequest("/profile/{type}", HTTPMethods.Post, null, false);
        request.SetUrlSegment("type", friendType.ToString().ToLower());

        request.SetParameter("skip", skip);
        request.SetParameter("limit", limit);
        request.SetParameter("syllabus", ProfileManager.CurrentInstrument.ApiString());

        api.Execute<GetFriendResult>(request, (result) => GetFriendsFinished(result, onFinished));
    }

    public static void SearchFriendsAsync(string searchPhrase, int skip, int limit, Action<GetFriendResult> onFinished)
    {
        var request = new ApiRequest("/profile/search", HTTPMethods.Post, null, false);
        request.SetParameter("skip", skip);
        request.SetParameter("limit", limit);
        request.SetParameter("syllabus", ProfileManager.CurrentInstrument.ApiString());
        // Surrounding whitespace is removed before the phrase is sent.
        request.SetParameter("search", searchPhrase.Trim());
        
        api.Execute<GetFriendResult>(request, (result) => GetFriendsFinished(result, onFinished));
    }

    static void GetFriendsFinished(ApiResult<GetFriendResult> result, Action<GetFriendResult> onFinished)
    {
        // Callers get null rather than an empty result, which list views treat as "keep the
        // current cursor".
        if (!result.IsSuccess)
        {
            result.LogError("Could not get friends");
            onFinished(null);
            return;
        }

        onFinished(result.Data);
    }

    public static void ToggleFollow(FriendData friendData, string followSource, string songType = null)
    {
        var request = new ApiRequest("/profile/{type}/{friendId}", HTTPMethods.Post, null, false);
        // The endpoint is chosen from the state before the flip. Example: Following true posts
        // "unfollow", sets Following to false and tracks "User Unfollowed".
        request.SetUrlSegment("type", friendData.Following ? "unfollow" : "follow");
        request.SetUrlSegment("friendId", friendData.UserID);
        request.Execute(ToggleFollowFinished);
        friendData.Following = !friendData.Following;

        TrackToggleFollow(friendData.Following, followSource, songType);
    }

    static void TrackToggleFollow(bool followed, string followSource, string songType)
    {
        var eventName = followed ? "User Followed" : "User Unfollowed";

        var eventParams = new Dictionary<string, object> { { "Follow Source", followSource } };

        // "Song Type" is only added when a value is given. Callers from the friend list pass null.
        if (songType != null)
            eventParams.Add("Song Type", songType);

        Track.DesignEvent(eventName, eventParams, true, true);
    }

    static void ToggleFollowFinished(ApiResult result)
    {
        // The null check covers the case where no view is subscribed.
        if (result.IsSuccess && FriendToggled != null)
            FriendToggled();
    }
}
