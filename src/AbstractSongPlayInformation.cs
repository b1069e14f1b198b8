/*
 * Holds one result of playing a song part, with Json.NET names for its fields, and is the base
 * type the play records keep. The public constructor derives success from the star count, while
 * the protected one takes success directly and leaves StarCount for a subclass to set.
 */
using Newtonsoft.Json;

public class AbstractSongPlayInformation
{
	public AbstractSongPlayInformation(string songId, int part, int score, int stars)
	{
		SongId = songId;
		SongPartIndex = part;
		Score = score;
		PartFinishedSuccessfully = stars > 0;
		StarCount = stars;
	}

	protected AbstractSongPlayInformation(string songId, int part, int score, bool finished)
	{
		SongId = songId;
		SongPartIndex = part;
		Score = score;
		PartFinishedSuccessfully = finished;
	}

	[JsonProperty("songId")]
	public string SongId { get; set; }

	[JsonProperty("songPartId")]
	public int SongPartIndex { get; set; }

	[JsonProperty("score")]
	public int Score { get; set; }

	[JsonProperty("finished")]
	public bool PartFinishedSuccessfully { get; set; }

	[JsonProperty("stars")]
	public int StarCount { get; set; }

	public override string ToString()
	{
		return string.Format("SongId = {0}, SongPartIndex = {1}, Score = {2}, StarCount = {3}", SongId, SongPartIndex, Score, StarCount);
	}
}
