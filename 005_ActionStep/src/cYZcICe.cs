/// <summary>
/// Loads a song's backing track. Holds the track description that the SoundCloud API returns.
/// </summary>
public static class cYZcICe
{
    /// <summary>A SoundCloud track: title, uploader and stream address.</summary>
    public class BXWHCBA
    {
        public string Title { get; set; }
        public TrackUser User { get; set; }
        [Newtonsoft.Json.JsonProperty("stream_url")]
        public string StreamUrl { get; set; }
    }

    public class TrackUser
    {
        public string Username { get; set; }
    }
}
