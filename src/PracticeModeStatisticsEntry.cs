using Newtonsoft.Json;

/// <summary>
/// One pass through the practice loop of a song, as sent to the server with the practice-mode
/// statistics (ScoresHelper.SendPracticeModeStatistics): the loop's range and speed and how many
/// of the events evaluated in the pass were played right.
/// </summary>
public class PracticeModeStatisticsEntry
{
	[JsonProperty("songId")]
	public string SongId { get; set; }

	[JsonProperty("loopStart")]
	public double LoopStartSeconds { get; set; }

	[JsonProperty("loopEnd")]
	public double LoopEndSeconds { get; set; }

	[JsonProperty("speed")]
	public double PlaybackSpeed { get; set; }

	[JsonProperty("evaluatedEvents")]
	public int EvaluatedEvents { get; set; }

	[JsonProperty("correctEvents")]
	public int CorrectEvents { get; set; }
}
