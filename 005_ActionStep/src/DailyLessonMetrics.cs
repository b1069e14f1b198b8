using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Sent under the "metrics" key with each stage update to /profile/daily_lesson/track.
/// </summary>
public class DailyLessonMetrics
{
    [JsonProperty("evaluated_notes")]
    public int EvaluatedNotes { get; set; }

    [JsonProperty("successful_notes")]
    public int SuccessfulNotes { get; set; }

    [JsonProperty("evaluated_chords")]
    public int EvaluatedChords { get; set; }

    [JsonProperty("successful_chords")]
    public int SuccessfulChords { get; set; }
}
