/*
 * Json.NET shapes for a daily-lesson info response: the result maps snake_case keys to a status
 * code, the next lesson time, per-stage info keyed by stage, and metrics.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

public class DailyLessonInfoResult
{
    [JsonProperty("status_code")]
    public DailyLessonStatusCode StatusCode { get; private set; }

    [JsonProperty("next_lesson_utc")]
    public DateTime NextLessonUTC { get; private set; }

    [JsonProperty("stages")]
    public Dictionary<DailyLessonKey, DailyLessonStageInfo> StageStatuses { get; private set; }

    [JsonProperty("metrics")]
    public DailyLessonMetrics Metrics { get; private set; }
}

public class DailyLessonStageInfo
{
    /// <summary>
    /// Json.NET builds instances through this constructor. Length and runtime arrive in seconds and
    /// become TimeSpans, so 90.5 becomes 1 min 30.5 s. Path and variant may be omitted and then
    /// stay null.
    /// </summary>
    [JsonConstructor]
    public DailyLessonStageInfo(float length, float runtime, LearnPathType? path = default(LearnPathType?), int? variant = default(int?))
    {
        this.Length = TimeSpan.FromSeconds(length);
        this.Runtime = TimeSpan.FromSeconds(runtime);
        this.Path = path;
        this.Variant = variant;
    }

    public TimeSpan Length { get; private set; }
    public TimeSpan Runtime { get; private set; }
    public LearnPathType? Path { get; private set; }
    public int? Variant { get; private set; }
}
