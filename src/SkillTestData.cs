/*
 * Records a single play of a song for storage as JSON: song id, play time, song length in seconds,
 * a play count and the instrument as its API string. The constructor converts its DateTime and
 * TimeSpan arguments and passes them to Initialize, which sets every serialized property.
 */
using System;
using JsonFx.Json;
using Newtonsoft.Json;
using UnityEngine;

public class SkillTestData
{
    [JsonConstructor]
    public SkillTestData(string songId, DateTime timeStamp, TimeSpan songLength)
    {
        // The int cast drops fractions of a second, the play count is always 1 here, and the
        // instrument comes from the current profile when the object is built.
        Initialize(songId, (int)timeStamp.Subtract(new DateTime(1970, 1, 1)).TotalSeconds, 1, songLength.TotalSeconds, ProfileManager.CurrentInstrument);
    }

    [JsonProperty("songId")]
    public string SongId { get; set; }

    [JsonProperty("time")]
    public int TimeStamp { get; set; }

    [JsonProperty("song_length")]
    public double SongLengthInSeconds { get; set; }

    [JsonProperty("simplePlayCount")]
    // currently songs are only played once. 
    public int SimplePlayCount { get; set; }

    [JsonProperty("instrument")]
    private string SongInstrument { get; set; }

    private void Initialize(string songId, int time, int playCount, double songLength, Instrument instrument = 0)
    {
        SongId = songId;
        SimplePlayCount = playCount;
        TimeStamp = time;
        SongLengthInSeconds = songLength;
        SongInstrument = InstrumentEx.ApiString(instrument);
    }
    
    public override string ToString()
    {
        return string.Format("SongId = {0}, SimplePlayCount{1}, songLength{2}, instrument = {3}", SongId, SimplePlayCount, SongLengthInSeconds, SongInstrument);
    }
}
