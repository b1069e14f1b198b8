/*
 * Reports the start and finish of a learning task as analytics events. Each report calls
 * AnalyticsService.SendEvent twice with the same event name, title, type and source. The two calls
 * pass opposite values for the two trailing flags, and the first keys the id as "id" while the
 * second keys it as "task_id". The source is read from the daily-lesson state at the moment of
 * sending.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Zenject;

public static partial class AnalyticsManager
{
    public static void TaskStarted(LearnTask task)
    {
        AnalyticsService.SendEvent("Task Started", new Dictionary<string, object>(){
            { "name", task.Title },
            { "id", task.Id },
            { "type", task.Type },
            { "source", GetLearnContext() }
        }, false, true);
        
        AnalyticsService.SendEvent("Task Started", new Dictionary<string, object>(){
            { "name", task.Title },
            { "task_id", task.Id },
            { "type", task.Type },
            { "source", GetLearnContext() }
        }, true, false);
    }

    public static void TaskFinished(LearnTask task)
    {
        AnalyticsService.SendEvent("Task Finished", new Dictionary<string, object>(){
            { "name", task.Title },
            { "id", task.Id },
            { "type", task.Type },
            { "source", GetLearnContext() }
        }, false, true);
        
        AnalyticsService.SendEvent("Task Finished", new Dictionary<string, object>(){
            { "name", task.Title },
            { "task_id", task.Id },
            { "type", task.Type },
            { "source", GetLearnContext() }
        }, true, false);
    }

    static string GetLearnContext()
    {
        // Reads the reactive value at call time, so a task started inside a daily lesson reports
        // "Daily Lesson" and anything else reports "Mission".
        return DailyLessonState.IsUserInActiveLesson.Value ? "Daily Lesson" : "Mission";
    }
}
