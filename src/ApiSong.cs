/*
 * Describes a song read from JSON that can also be rated. The rating metadata is rebuilt from
 * AverageRating on every read, so changing the returned object never changes the song.
 */
using Newtonsoft.Json;
using UniRx;

public class ApiSong : SongInfo, IRateable
{
	[JsonIgnore]
	string IRateable.RateableId
	{
		// The rateable id is always null, even when Id is set.
		get { return null; }
	}
	
	[JsonIgnore] 
	RatingMeta IRateable.MetaData
	{
		get
		{
			var metaData = new RatingMeta();
			metaData.AverageRating.Value = this.AverageRating;
			return metaData;
		}
	}
	
    public string Id { get; set; }
    public string Title { get; set; }
    public string Artist { get; set; }
    public int Level { get; set; }
    [JsonProperty("avgRating")]
    public float AverageRating { get; set; }
    [JsonConverter(typeof(FloatToIntJsonConverter))]
    public int PlayCount { get; set; }
    [JsonProperty("owner_username")]
    public string OwnerUsername { get; set; }
}
