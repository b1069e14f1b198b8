using BestHTTP;
using System;
using System.Collections.Generic;
using UnityEngine;

// Manages all DailyGoals.
public static class DailyGoalRepository {
    // Caches all DailyGoals.
    // Each goal is stored by its type and stamped with the date of its update.
    public class DailyGoalCache {
        Dictionary<DailyGoalType, DailyGoal> goals = new Dictionary<DailyGoalType, DailyGoal>();

        public DailyGoal this[DailyGoalType key] {
            get {
                if (!goals.ContainsKey(key)) {
                    // Reading an unknown type stores a null entry, so a first lookup returns null.
                    goals.Add(key, null);
                }
                return goals[key];
            }
            set {
                // Writing stamps the goal with today's date, so a null value throws here.
                value.LatestUpdateStamp = System.DateTime.Today.ToString("d");
                goals[key] = value;
            }
        }
        public void Clear() {
            goals.Clear();
        }
    }

    static readonly Dictionary<DailyGoalType, RequestExecutor> executors = new Dictionary<DailyGoalType, RequestExecutor>();
    static readonly DailyGoalCache cache = new DailyGoalCache();

    public static void Get<T>(DailyGoalType goalType, Action<T> onFinished = null, bool forceRefresh = false)
                                where T : DailyGoal {
        DailyGoalType type = goalType;
        Action<T> callback = onFinished;

        // When the DailyGoal feature is not enabled,
        // return.
        if (!FeatureFlags.DailyGoal.IsEnabled) {
            return;
        }

        // When the cached value exists and is not outdated, and forceRefresh is false
        // return the cached value.
        if (cache[type] != null && !cache[type].IsOutdated && !forceRefresh) {
            if (callback != null)
                callback(cache[type] as T);

            return;
        }

        // One executor per goal type is created lazily and kept for the whole session.
        if (!executors.ContainsKey(type)) {
            executors.Add(type, new RequestExecutor());
        }

        var req = new ApiRequest("/profile/daily_goal/{type}");

        // The enum name is lowercased to fill the type segment of the path.
        req.SetUrlParameter("type", type.ToString().ToLower());

        // Execute the request. Callback action gets executed after completion.
        executors[type].Execute<T>(req, (response) => OnGetDailyGoalFinished(type, response, callback));
    }

    public static void Update(DailyGoalType goalType, int value) {
        // When the DailyGoal feature is not enabled,
        // return.
        if (!FeatureFlags.DailyGoal.IsEnabled) {
            return;
        }

        if (cache[goalType] == null) {
            Debug.LogWarning("[DailyGoalRepository] There was no cache of type '" + 
                             goalType + "' to update.");
            return;
        }

        // The count is read before the update so a new reach can be detected afterwards.
        int timesReached = cache[goalType].GetTimesReached();

        switch (goalType) {
            case DailyGoalType.Highscore:
                (cache[goalType] as HighscoreDailyGoal).UpdateHighscore(value);
                break;

            // Different patterns may be implemented for different sources.
            // Currently, only Highscore handling is implemented. 
        }

        // The flag is only ever set here, never cleared, so a reach stays reported until it is
        // checked and reset.
        cache[goalType].CurrentWasReached |= (timesReached < cache[goalType].GetTimesReached());
    }

    public static bool CheckReachedAndReset(DailyGoalType goalType) {
        // When the DailyGoal feature is not enabled,
        // return.
        if (!FeatureFlags.DailyGoal.IsEnabled) {
            return false;
        }

        if (cache[goalType] == null) {
            Debug.LogWarning("[DailyGoalRepository] There was no cache of type '" +
                goalType + "' to check for Completion.");
            return false;
        }

        // Reading clears the flag, so each reach is reported once.
        bool reached = cache[goalType].CurrentWasReached;
        cache[goalType].CurrentWasReached = false;
        return reached;
    }

    public static void ClearCache() {
        cache.Clear();
    }

    static void OnGetDailyGoalFinished<T>(DailyGoalType goalType, ApiResponse<T> response, Action<T> onFinished)
                                            where T : DailyGoal {
        // On failure the callback still runs, with null, and the cache is left as it was.
        if (!response.IsSuccess) {
            Debug.LogWarning("Could not get daily goal: " + response);
            if (onFinished != null) {
                onFinished(null);
            }
            return;
        }

        // The goal must be stored before Initialize so later calls see the stamped, initialized
        // instance.
        cache[goalType] = response.Data as DailyGoal;
        cache[goalType].Initialize();

        if (onFinished != null) {
            onFinished(cache[goalType] as T);
        }
    }
}
