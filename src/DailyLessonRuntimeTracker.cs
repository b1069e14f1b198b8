/*
 * Sends daily lesson progress to the server as POST requests without a callback and logs matching
 * analytics events, while summing play time for the current session. The static constructor
 * subscribes to the lesson start and end streams, so start and end reporting begins on first use
 * of the class. Stage progress is sent only when TrackProgress is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BestHTTP;
using UniRx;
using static DailyLesson;

public static class DailyLessonRuntimeTracker
{
    static DailyLessonRuntimeTracker()
    {
        LessonStart.Subscribe(OnLessonStarted);
        LessonEnd.Subscribe(OnLessonEnded);
        Reset();
    }

    public static TimeSpan CurrentSessionRuntime { get; private set; }

    /// <summary>
    /// True once any positive play time has been tracked since the last Reset.
    /// </summary>
    public static bool HasRuntimeInCurrentSession { get { return CurrentSessionRuntime > TimeSpan.Zero; } }

    public static void Reset()
    {
        CurrentSessionRuntime = TimeSpan.Zero;
    }

    public static void TrackProgress( DailyLessonStage stage, DailyLessonMetrics metrics )
    {
        var request = CreateRequest("/profile/daily_lesson/track");
        request.AddParameter("stage_key", stage.Key.ToString());
        request.AddParameter("time_delta", stage.Progress.LastPlayTimeDelta.TotalSeconds);
        request.AddParameter("metrics", metrics);

        if (stage.Path.HasValue) { request.AddParameter("stage_path", (int)stage.Path.Value); }

        // Passing null means the response is not handled here.
        request.Execute(null);

        // The stage counts as newly started when its runtime before this delta was zero; e.g.
        // runtime 30s with a 30s delta logs the start.
        if (stage.Progress.Runtime.Value - stage.Progress.LastPlayTimeDelta == TimeSpan.Zero)
        {
            DailyLessonAnalytics.LogDailyLessonPartStarted(stage.Key);
        }

        // This checks the current state, so each call made while the stage is completed logs the
        // finish event.
        if (stage.IsCompleted.Value)
        {
            DailyLessonAnalytics.LogDailyLessonPartFinished(stage.Key);
        }

        CurrentSessionRuntime +=  stage.Progress.LastPlayTimeDelta;

        Debug.LogFormat("[DailyLessonProgressTracker] Tracked progress for Stage '{1}' (timeDelta={0})",
            stage.Progress.LastPlayTimeDelta.TotalSeconds, stage.Key);
    }

    private static void TrackLessonStart( List<Dictionary<string, object>> stageProgress )
    {
        var request = CreateRequest("/profile/daily_lesson/start");
        request.AddParameter("stages", stageProgress);

        request.Execute(null);

        Debug.Log("[DailyLessonProgressTracker] Tracked the start of the lesson.");

        DailyLessonAnalytics.LogDailyLessonStarted(Blueprint.ExpectedLength.Value);
    }

    private static void TrackLessonEnd()
    {
        var request = CreateRequest("/profile/daily_lesson/end");

        request.Execute(null);

        Debug.Log("[DailyLessonProgressTracker] Tracked the end of the lesson.");

        DailyLessonAnalytics.LogDailyLessonFinished(Blueprint.ExpectedLength.Value);
    }

    private static ApiRequest CreateRequest( string endpoint )
    {
        return new ApiRequest(endpoint, HTTPMethods.Post, null, false);
    }

    private static void OnLessonStarted(UniRx.Unit _)
    {
        var dailyLesson = Blueprint;
        // The per-stage dictionaries from the blueprint are what get sent as the stages parameter.
        var stageProgressDictionaries = dailyLesson.DataSignature();

        TrackLessonStart(stageProgressDictionaries);
    }

    private static void OnLessonEnded(UniRx.Unit _)
    {
        TrackLessonEnd();
    }
}
