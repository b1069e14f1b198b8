/*
 * Holds one lesson's performance counts, notes and chords evaluated against those played
 * successfully, plus the played mission ids, serialized by Newtonsoft.Json under snake_case keys.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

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

    /// <summary>The ids of the missions played in this lesson, each once.</summary>
    [JsonProperty("played_missions")]
    public List<string> PlayedMissionIds { get; set; } = new List<string>();
}
