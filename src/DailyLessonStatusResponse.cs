/*
 * Daily lesson status read from JSON: a status code, the next lesson time, per-stage statuses
 * keyed by lesson key, and the lesson's metrics.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class DailyLessonStatusResponse
{
    [JsonProperty("status_code")]
    public DailyLessonStatusCode StatusCode { get; private set; }

    [JsonProperty("next_lesson_utc")]
    public DateTime NextLessonDateTime { get; private set; }

    [JsonProperty("stages")]
    public Dictionary<DailyLessonKey, DailyLessonStageStatusResponse> StageStatuses { get; private set; }

    [JsonProperty("metrics")]
    public DailyLessonMetrics Metrics { get; private set; }
}
