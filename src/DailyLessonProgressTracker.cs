/*
 * Reports daily lesson progress to the server and to analytics. The static constructor runs on
 * first use of the class and subscribes to the lesson's start and end streams, which post to the
 * start and end endpoints. TrackProgress posts one stage's latest play delta and logs part start
 * and finish. It also adds the delta to the session runtime until Reset clears it.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using UniRx;
using UnityEngine;

public static class DailyLessonProgressTracker
{
    static DailyLessonProgressTracker()
    {
        DailyLesson.LessonStart.Subscribe(HandleLessonStart);
        DailyLesson.LessonEnd.Subscribe(HandleLessonEnd);
        Reset();
    }

    public static TimeSpan CurrentSessionRuntime { get; private set; }

    /// <summary>
    /// True once any positive delta has been tracked since the last Reset.
    /// </summary>
    public static bool HasRuntimeInCurrentSession
    {
        get { return CurrentSessionRuntime > TimeSpan.Zero; }
    }

    public static void Reset()
    {
        CurrentSessionRuntime = TimeSpan.Zero;
    }

    public static void TrackProgress(DailyLessonStage stage, DailyLessonMetrics metrics)
    {
        ApiRequest request = CreateRequest("/profile/daily_lesson/track");
        request.AddParameter("stage_key", stage.Key.ToString());
        request.AddParameter("time_delta", stage.Progress.LastPlayTimeDelta.TotalSeconds);
        request.AddParameter("metrics", metrics);
        if (stage.Path.HasValue)
        {
            request.AddParameter("stage_path", (int)stage.Path.Value);
        }
        // Executed with no callback, so the server's reply is not read.
        request.Execute(null);

        // Runtime minus this delta is zero only on the stage's first tracked play. A runtime of 30
        // s with a delta of 30 s logs a start, while a runtime of 50 s with a delta of 20 s does
        // not.
        if (stage.Progress.Runtime.Value - stage.Progress.LastPlayTimeDelta == TimeSpan.Zero)
        {
            DailyLessonAnalytics.LogDailyLessonPartStarted(stage.Key);
        }
        // Logged on every tracked play while the stage is completed, not just the play that
        // completed it.
        if (stage.IsCompleted.Value)
        {
            DailyLessonAnalytics.LogDailyLessonPartFinished(stage.Key);
        }
        CurrentSessionRuntime += stage.Progress.LastPlayTimeDelta;
        Debug.LogFormat("[DailyLessonProgressTracker] Tracked progress for Stage '{1}' (timeDelta={0})", stage.Progress.LastPlayTimeDelta.TotalSeconds, stage.Key);
    }

    private static void TrackLessonStart(List<Dictionary<string, object>> stages)
    {
        ApiRequest request = CreateRequest("/profile/daily_lesson/start");
        request.AddParameter("stages", stages);
        request.Execute(null);
        Debug.Log("[DailyLessonProgressTracker] Tracked the start of the lesson.");
        DailyLessonAnalytics.LogDailyLessonStarted(DailyLesson.Blueprint.ExpectedLength.Value);
    }

    private static void TrackLessonEnd()
    {
        ApiRequest request = CreateRequest("/profile/daily_lesson/end");
        request.Execute(null);
        Debug.Log("[DailyLessonProgressTracker] Tracked the end of the lesson.");
        DailyLessonAnalytics.LogDailyLessonFinished(DailyLesson.Blueprint.ExpectedLength.Value);
    }

    private static ApiRequest CreateRequest(string path)
    {
        return new ApiRequest(path, HTTPMethods.Post, null, false);
    }

    private static void HandleLessonStart(Unit unit)
    {
        TrackLessonStart(DailyLesson.Blueprint.DataSignature());
    }

    private static void HandleLessonEnd(Unit unit)
    {
        TrackLessonEnd();
    }
}
