using System;
using System.Linq;
using Newtonsoft.Json;
using UniRx;
using Privaren.Networking;

/// <summary>
/// Repository for fetching and reporting the profile activity of the current logged in user.
/// </summary>
public static class ProfileActivityRepository
{
    /// <summary>
    /// Shared by every caller; the cache and history fields are static, so all screens see one
    /// copy.
    /// </summary>
    private static readonly YLog Log = new YLog("ProfileActivityRepository");

    private static ActivityData cachedActivity;

    public static bool HasMoreActivityHistory { get; private set; }
    private static DateTime EarliestWeekDateInHistory { get; set; }

    /// <summary>
    /// Get a last summary of the current week representing the users profile activity.
    /// </summary>
    /// <param name="shouldBeCachedOne">When true this will throw an exception if there's no valid cached activity.</param>
    public static IObservable<ActivityData> GetCurrentWeekActivity(bool shouldBeCachedOne = false)
    {
        // An expired cache is dropped and the call repeats once. Reset nulls the cache, so the
        // second pass fetches or, with shouldBeCachedOne, errors instead.
        if (cachedActivity != null)
        {
            if (cachedActivity.HasExpired)
            {
                Reset();
                return GetCurrentWeekActivity(shouldBeCachedOne);
            }

            return Observable.Return(cachedActivity);
        }

        if (shouldBeCachedOne)
        {
            // Errors go through the observable rather than being thrown, so callers handle them in
            // their error callback.
            return Observable.Throw<ActivityData>(new Exception("[ProfileActivityRepository] There's no activity cache available (shouldBeCachedOne=true)."));
        }

        // The cache is only written in Do after a response arrives. Calls made before then don't
        // see it.
        return HTTP.RequestJson<ActivityData>(new YSAPIRequest("/profile/activity"))
            .Select(response => response.Data)
            .DoOnError(error => Log.Error(error.Message))
            .Do(
            activity =>
            {
                EarliestWeekDateInHistory = ActivityData.EarliestWeekDate;
                // True when the earliest loaded week is later than the earliest week the server
                // holds, meaning older weeks can still be requested.
                HasMoreActivityHistory = activity.FirstWeek.Date > EarliestWeekDateInHistory;

                cachedActivity = activity;
            });
    }

    /// <summary>
    /// Gets a sequence of 16 summaries of the user's profile activity ordered by the most recent date.
    /// </summary>
    /// <param name="weeksAmount">The amount of weeks from the history to fetch.</param>
    public static IObservable<ActivityData.ActivityHistory> GetHistoryActivity(int weeksAmount = 16)
    {
        // History is anchored to the current week's data, so the current week is always resolved
        // first, from cache or network.
        return GetCurrentWeekActivity().ContinueWith(activity =>
        {
            if (!HasMoreActivityHistory)
            {
                // With nothing older, no request is sent and an empty history is returned.
                return Observable.Return(ActivityData.ActivityHistory.Empty);
            }

            var firstWeek = activity.FirstWeek;
            // The range ends at the earliest loaded week. With the default 16 weeks, start_date is
            // 112 days before it.
            return HTTP.RequestJson<ActivityData.ActivityHistory>(new APIParameterBuilder()
                .WithUrlParameter("start_date", firstWeek.Date.AddDays(-7 * weeksAmount).ToString("yyyy-MM-dd"))
                .WithUrlParameter("end_date", firstWeek.Date.ToString("yyyy-MM-dd"))
                .ToRequest("/profile/activity/history"))
                .Select(
                    response =>
                    {
                        // Weeks from the first loaded week's date on are dropped, read before
                        // PrependHistory merges the new weeks.
                        response.Data.RemoveWeeksFrom(activity.FirstWeek.Date);
                        return response.Data;
                    })
                .DoOnError(
                    error => Log.Warning("Failed to retrieve history due to: {0}", error.Message))
                .Do(
                    history =>
                    {
                        activity.PrependHistory(history);
                        // Recomputed after the merge, so the next call pages back from whatever
                        // FirstWeek is now.
                        HasMoreActivityHistory = activity.FirstWeek.Date > EarliestWeekDateInHistory;
                    });
        });
    }

    /// <summary>
    /// Retrieves the current weekly activity goal.
    /// </summary>
    public static IObservable<ActivityData.WeeklyGoal> GetCurrentWeekActivityGoal(bool shouldBeCachedOne = false)
    {
        return GetCurrentWeekActivity(shouldBeCachedOne)
            .Select(activity => activity.GoalActivity);
    }

    /// <summary>
    /// Forcefully update the cached number of active days.
    /// </summary>
    public static void UpdateActiveDays(params Tuple<ActivityType, int>[] activeDays)
    {
        // Only the local cached activity changes; nothing is sent to the server. With no cache
        // this triggers a fetch first.
        GetCurrentWeekActivity().Subscribe(
            activity => activity.AddProgress(activeDays),
            error => Log.Warning("Error while updating the profile activity: {0}.", error.Message));
    }

    /// <summary>
    /// Forcefully update the active days by the given amount.
    /// </summary>
    public static void IncrementActiveDays(ActivityType activityType, int amount)
    {
        UpdateActiveDays(Tuple.Create(activityType, amount));
    }

    /// <summary>
    /// Updates the server side goal activity.
    /// </summary>
    public static void UpdateGoalActivity(ActivityType activityType, int targetKey)
    {
        GetCurrentWeekActivity().Subscribe(
            activity =>
            {
                // Captured before the local reset so a failed request can restore them.
                var previousType = activity.GoalActivity.Type;
                var previousTargetKey = activity.GoalActivity.Target.Key;

                // We don't want to send an update request to the back-end if nothing really changes.
                if (activityType == previousType && targetKey == previousTargetKey)
                {
                    return;
                }

                // Reset the goal activity to the one chosen by the user.
                activity.GoalActivity.Reset(activity.ActivityGoalIndex[activityType], targetKey);

                // Update the server side.
                var request = new ApiRequest("/profile/activity_goal", BestHTTP.HTTPMethods.Post);
                // The local goal is already changed before the request goes out.
                // RevertGoalActivityOnFailure undoes it if the server rejects it.
                request.AddParameter("type", activityType.ToApiString());
                request.AddParameter("target_key", targetKey);
                request.Execute(
                    response => RevertGoalActivityOnFailure(response, previousType, previousTargetKey));
            });
    }

    /// <summary>
    /// Resets the cached activity.
    /// </summary>
    public static void Reset()
    {
        // Only the activity is dropped; HasMoreActivityHistory and EarliestWeekDateInHistory keep
        // their values until the next fetch.
        cachedActivity = null;
    }

    private static void RevertGoalActivityOnFailure(ApiResponse response, ActivityType previousType, int previousTargetKey)
    {
        if (!response.IsSuccess)
        {
            // The cache is read again rather than the activity captured earlier. The revert
            // applies to whatever is cached when the response arrives, fetching one if it was
            // cleared.
            GetCurrentWeekActivity().Subscribe(
                activity => activity.GoalActivity.Reset(activity.ActivityGoalIndex[previousType], previousTargetKey));
        }
    }
}
