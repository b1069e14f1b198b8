/*
 * Records a lightweight play of a whole song for Json.NET, storing the time as whole seconds since
 * the Unix epoch and the length in seconds.
 */
using System;
using Newtonsoft.Json;

public class SimpleSongPlay
{
	[JsonConstructor]
	public SimpleSongPlay(string songId, DateTime timeStamp, TimeSpan songLength)
	{
		// Each instance counts as one simple play, and the instrument is whatever ProfileManager
		// reports as current when the object is built, including when Json.NET builds it.
		CreateSimpleSongPlay(songId, (int)timeStamp.Subtract(new DateTime(1970, 1, 1)).TotalSeconds, 1, songLength.TotalSeconds, ProfileManager.CurrentInstrument);
	}

	[JsonProperty("songId")]
	public string SongId { get; set; }

	[JsonProperty("time")]
	public int TimeStamp { get; set; }

	[JsonProperty("song_length")]
	public double SongLengthInSeconds { get; set; }

	[JsonProperty("simplePlayCount")]
	public int SimplePlayCount { get; set; }

	[JsonProperty("instrument")]
	private string SongInstrument { get; set; }

	private void CreateSimpleSongPlay(string songId, int timeStamp, int simplePlayCount, double songLength, Instrument instrument = Instrument.Unknown)
	{
		SongId = songId;
		SimplePlayCount = simplePlayCount;
		TimeStamp = timeStamp;
		SongLengthInSeconds = songLength;
		SongInstrument = InstrumentEx.ApiString(instrument);
	}

	public override string ToString()
	{
		return $"SongId = {SongId}, SimplePlayCount{SimplePlayCount}, songLength{SongLengthInSeconds}, instrument = {SongInstrument}";
	}
}
