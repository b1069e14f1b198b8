using System.Collections.Generic;
using Newtonsoft.Json;
using UniRx;

public class EduSong : SongInfo, IRateable
{
    public string Id { get; set; }
    public string Title { get; set; }
    public string Artist { get; set; }
    public int Level { get; set; }

    [JsonProperty("avgRating")] public float AverageRating { get; set; }

    /// <summary>
    /// PlayCount is read through FloatToIntJsonConverter instead of the default int handling.
    /// </summary>
    [JsonConverter(typeof(FloatToIntJsonConverter))]
    public int PlayCount { get; set; }

    [JsonProperty("owner_username")] public string OwnerUsername { get; set; }

    /// <summary>
    /// Has no rateable id; the interface always returns null for it.
    /// </summary>
    [JsonIgnore]
    string IRateable.RateableId => null;

    [JsonIgnore]
    RatingMeta IRateable.MetaData
    {
        // Builds a new RatingMeta on each access and fills in only the average rating. Changes
        // made to the returned object do not flow back to the song.
        get
        {
            var meta = new RatingMeta();
            meta.AverageRating.Value = this.AverageRating;
            return meta;
        }
    }
}

public class EduSongList
{
    public List<EduSong> Songs { get; set; }
}

public class EduUsernameList
{
    public List<string> Usernames { get; set; }
}
