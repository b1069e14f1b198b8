using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// A song's "meta" object: tuning, capo, play counts, transcription and licence flags, plus the
/// rating data every rateable item has.
/// </summary>
public class SongSongMeta : RatingMeta
{
    [JsonProperty("tuning")] public sbyte[] Tuning { get; set; }
    [JsonProperty("capo")] public int Capo { get; set; }
    [JsonProperty("playCount"), JsonConverter(typeof(FloatToIntJsonConverter))] public int PlayCount { get; set; }
    [JsonProperty("simplePlayCount")] public int SimplePlayCount { get; set; }
    [JsonProperty("isTranscribed")] public bool IsTranscribed { get; set; }
    [JsonProperty("isChordsTranscribed")] public bool IsChordsTranscribed { get; set; }
    [JsonProperty("isMelodyTranscribed")] public bool IsMelodyTranscribed { get; set; }
    [JsonProperty("isLicensed")] public bool IsLicensed { get; set; }
    /// <summary>How many events each part of the song has (used to tell whether measures changed).</summary>
    [JsonProperty("eventsInParts")] public List<int> EventsInParts { get; set; }

    /// <summary>
    /// The fields a song upload sends: tuning, capo and the events in each part when set, and the
    /// transcription flags.
    /// </summary>
    public Dictionary<string, object> ToRequestDictionary()
    {
        var meta = new Dictionary<string, object>();
        if (Tuning != null)
            meta.Add("tuning", Tuning);
        if (Capo > 0)
            meta.Add("capo", Capo);
        meta.Add("isTranscribed", IsTranscribed);
        meta.Add("isChordsTranscribed", IsChordsTranscribed);
        meta.Add("isMelodyTranscribed", IsMelodyTranscribed);
        if (EventsInParts != null)
            meta.Add("eventsInParts", EventsInParts);
        return meta;
    }
}
