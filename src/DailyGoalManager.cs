using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's daily goals, one log a goal type (today's count toward the goal first, then the days
/// before): read from the server once a day and kept until the day changes, what is earned since counted
/// in it. Nothing is read while the daily goal feature is off.
/// </summary>
public static class DailyGoalManager
{
    private static readonly Dictionary<DailyGoalType, DailyGoalLog> logs = new Dictionary<DailyGoalType, DailyGoalLog>();
    private static readonly Dictionary<DailyGoalType, DateTime> readOn = new Dictionary<DailyGoalType, DateTime>();

    /// <summary>
    /// Hands the goal's log to onLoaded: the one read today, or else a fresh one from the server.
    /// onLoaded is not called when the server fails.
    /// </summary>
    public static void Get(DailyGoalType type, Action<DailyGoalLog> onLoaded)
    {
        if (!FeatureToggles.DailyGoal.IsEnabled)
        {
            return;
        }
        DailyGoalLog log;
        if (logs.TryGetValue(type, out log) && readOn[type] == DateTime.Today)
        {
            onLoaded(log);
            return;
        }
        var request = new ApiRequest("/profile/daily_goal/{type}");
        request.AddUrlSegment("type", type.ToString().ToLower());
        request.Execute<DailyGoalLog>(response =>
        {
            if (!response.IsSuccess || response.Data == null)
            {
                Debug.LogWarning("Could not get daily goal " + type + ": " + response.Message);
                return;
            }
            response.Data.Initialize();
            logs[type] = response.Data;
            readOn[type] = DateTime.Today;
            onLoaded(response.Data);
        });
    }

    /// <summary>
    /// What the player earned since today's log was read (the stars of a song played) counts in it, as the server
    /// counts it; with no log read today the next read brings it.
    /// </summary>
    public static void AddCount(DailyGoalType type, int amount)
    {
        DailyGoalLog log = ReadToday(type);
        if (log != null)
        {
            log.AddCount(amount);
        }
    }

    /// <summary>Whether today's count of the goal, as last read, has reached the goal.</summary>
    public static bool HasReachedGoal(DailyGoalType type)
    {
        DailyGoalLog log = ReadToday(type);
        return FeatureToggles.DailyGoal.IsEnabled && log != null && log.Current.TimesReached > 0;
    }

    /// <summary>The goal's log as read today, with today's count in it; null when none was.</summary>
    private static DailyGoalLog ReadToday(DailyGoalType type)
    {
        DailyGoalLog log;
        return logs.TryGetValue(type, out log) && readOn[type] == DateTime.Today && log.Log != null && log.Log.Count > 0 ? log : null;
    }
}
