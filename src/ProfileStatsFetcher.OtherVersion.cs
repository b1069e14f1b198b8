/*
 * Keeps the current ProfileStats, built from a dictionary at construction, and can replace it with
 * a fresh copy from the stats endpoint, announcing completion through a static event.
 */
using System;
using System.Collections.Generic;

public class ProfileStatsFetcher
{
    /// <summary>
    /// Static, so at most one fetch runs at a time across all instances.
    /// </summary>
    static bool _isLoading;

    public static event Action ProfileStatsFetchedEvent;

    public ProfileStatsFetcher(Dictionary<string, object> source)
    {
        Stats = new ProfileStats();
        Stats.Initialize(source);
    }

    public ProfileStats Stats { get; private set; }

    public void FetchProfileStatsIfNecessary()
    {
        if (!SingletonBehaviour<ProfileManager>.Instance.HasProfile() || _isLoading)
        {
            return;
        }

        _isLoading = true;

        var request = new AuthenticatedRequest("/profile/stats", BestHTTP.HTTPMethods.Get, null, false);
        request.Execute<ProfileStats>(result => OnStatsResponse(result));
    }

    private void OnStatsResponse(AuthenticatedResult<ProfileStats> result)
    {
        if (result.IsSuccess)
        {
            // Deserialization doesn't call Initialize, so the summary and formatted strings are
            // generated here.
            Stats = result.Data;
            Stats.GenerateStatsSummary();
        }

        // The flag is cleared and the event raised after failures too, leaving the old Stats in
        // place.
        _isLoading = false;

        if (ProfileStatsFetchedEvent != null)
        {
            ProfileStatsFetchedEvent();
        }
    }
}
