using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>The server's answer to /student/{uid}/songs: the songs found for the search.</summary>
public class GetSongResponse
{
    [JsonProperty("songs")]
    public List<SongData> Songs { get; set; }
}
