/*
 * Wraps the profile API for friends: listing by type, listing unfollowed FB friends, searching,
 * and following or unfollowing. Each listing call is a POST that sends the current instrument as
 * "syllabus" and hands the parsed FriendsList, or null on failure, to the caller's callback
 * through GotFriends. ToggleFollow flips the local flag at once, logs an analytics event, and
 * raises FriendToggled only when the server reports success.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using JsonFx.Json;
using Newtonsoft.Json;
using UnityEngine;

public static class FriendManager
{
    /// <summary>
    /// One page of profiles; NextSkip is the offset for the next request, read from "next_skip".
    /// </summary>
    public class FriendsList
    {
        public List<FriendProfile> Profiles { get; set; }

        [JsonPropertyAttribute("next_skip")]
        public int NextSkip { get; set; }
    }

    private static Action<ApiResponse> followRequestCallback;
    private static HttpJsonExecutor httpJsonExecutor = new HttpJsonExecutor();

    public static void GetFriendsFor(FriendListType type, int skip, int limit, Action<FriendsList> callback)
    {
        ApiRequest request = new ApiRequest("/profile/{type}", HTTPMethods.Post);

        // The path segment is the enum name in lower case.
        request.AddUrlSegment("type", type.ToString().ToLower());
        request.AddParameter("skip", skip);
        request.AddParameter("limit", limit);

        request.AddParameter("syllabus", InstrumentEx.ApiString(ProfileManager.CurrentInstrument));

        httpJsonExecutor.Execute<FriendsList>(request, data => GotFriends(data, callback));
    }

    public static void GetFriendsNotYetFollowedOnFB(Action<FriendsList> callback)
    {
        ApiRequest request = new ApiRequest("/profile/unfollowed_fb_friends", HTTPMethods.Post);

        request.AddParameter("syllabus", InstrumentEx.ApiString(ProfileManager.CurrentInstrument));

        httpJsonExecutor.Execute<FriendsList>(request, data => GotFriends(data, callback));
    }

    public static void Search(string searchPhrase, int skip, int limit, Action<FriendsList> callback)
    {
        ApiRequest request = new ApiRequest("/profile/search", HTTPMethods.Post);

        request.AddParameter("skip", skip);
        request.AddParameter("limit", limit);

        request.AddParameter("syllabus", InstrumentEx.ApiString(ProfileManager.CurrentInstrument));

        // Surrounding whitespace is trimmed before the phrase is sent.
        request.AddParameter("search", searchPhrase.Trim());

        httpJsonExecutor.Execute<FriendsList>(request, data => GotFriends(data, callback));
    }

    private static void GotFriends(RestResponse<FriendsList> response, Action<FriendsList> callback)
    {
        // Failures are logged and reported as a null list, which callers must handle.
        if (!response.IsSuccess)
        {
            Debug.LogError("Could not get friends: " + response);
            callback(null);
        }
        else
        {
            callback(response.Data);
        }
    }

    public static void ToggleFollow(FriendProfile friend, string followSource, string tappingType = null)
    {
        ApiRequest friendToggleRequest = new ApiRequest("/profile/{type}/{friendId}", HTTPMethods.Post);
        // The action is picked from the state before the flip below: a friend already followed
        // gets an unfollow request.
        friendToggleRequest.AddUrlSegment("type", friend.Following ? "unfollow" : "follow");
        friendToggleRequest.AddUrlSegment("friendId", friend.UserID);
        // The finished handler is wrapped in a delegate once, and the cached delegate is reused on
        // later toggles.
        friendToggleRequest.Execute(followRequestCallback ?? (followRequestCallback = FollowRequestFinished));

        // The flag changes without waiting for the response and is not reverted here if the
        // request fails.
        friend.Following = !friend.Following;

        TrackFollow(friend.Following, followSource, tappingType);
    }

    static void TrackFollow(bool following, string followSource, string tappingType)
    {
        string eventName = following ? "User Followed" : "User Unfollowed";
        var parameters = new Dictionary<string, string>{{"Follow Source", followSource}};
        if (tappingType != null)
        {
            parameters.Add("Song Type",tappingType);
        }
        Analytics.LogEvent(eventName, "Game", string.Empty, parameters, true, true);
    }

    private static void FollowRequestFinished(ApiResponse response)
    {
        if (response.IsSuccess && FriendToggled != null)
        {
            FriendToggled();
        }
    }

    public static event Action FriendToggled;
}
