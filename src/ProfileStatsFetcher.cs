/*
 * Keeps a ProfileStats built from given data and replaces it with a fresh server copy on request,
 * raising a static event when each request ends.
 */
using System;
using System.Collections.Generic;
using BestHTTP;

public class ProfileStatsFetcher
{
	/// <summary>
	/// Static, so only one request runs at a time across all instances.
	/// </summary>
	private static bool isFetching;

	public static event Action ProfileStatsFetchedEvent;

	public ProfileStatsFetcher(Dictionary<string, object> statsData)
	{
		Stats = new ProfileStats();
		Stats.Load(statsData);
	}

	public ProfileStats Stats { get; private set; }

	public void FetchStats()
	{
		if (SingletonBehaviour<ProfileManager>.Instance.LoggedIn() && !isFetching)
		{
			isFetching = true;
			ApiRequest request = new ApiRequest("/profile/stats", HTTPMethods.Get, null, false);
			request.Execute<ProfileStats>(OnStatsFetched);
		}
	}

	private void OnStatsFetched(ApiResponse<ProfileStats> response)
	{
		if (response.IsSuccess)
		{
			Stats = response.Data;
			Stats.CalculateGlobal();
		}
		// Cleared and the event raised on failure too, in which case Stats keeps its old value.
		isFetching = false;
		if (ProfileStatsFetchedEvent != null)
		{
			ProfileStatsFetchedEvent();
		}
	}
}
