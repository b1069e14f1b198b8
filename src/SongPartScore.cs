/*
 * Holds the result of playing one song part and derives from it a weighted count of correct events
 * and a star rating from 0 to 4. Both public constructors feed a private one that sums the
 * per-timing counts and computes the stars once. The song-based constructor also records the
 * song's part count and instrument.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;

public class SongPartScore : AbstractSongPlayInformation {
	private KochavaMissionResultCollection timingRecord = null;
	private const float PartiallyCorrectEventWeight = 0.5f;

	/// <summary>
	/// playedAt becomes whole seconds since the Unix epoch, cut toward zero, with no time zone
	/// conversion.
	/// </summary>
	public SongPartScore(Song song, int songPartIndex, int score, int eventsInPart, DateTime playedAt, bool finished, int[]timing, int? fullyCorrectEvents = null)
		: this(song.SongId, songPartIndex, score, eventsInPart, (int)playedAt.Subtract(new DateTime(1970, 1, 1)).TotalSeconds, finished, timing, fullyCorrectEvents)
	{
		PartCount = song.AuxData.PartCount;
		SongInstrument = song.Instrument.ApiString();
	}

	/// <summary>
	/// Used by Json.NET when reading stored scores; with no fully-correct count given, every timing
	/// hit counts in full.
	/// </summary>
	[JsonConstructor]
	public SongPartScore(int[] timing, string songId, int songPartId, int score, int nbEvents, int time, bool finished)
		: this(songId, songPartId, score, nbEvents, time, finished, timing) {

	}

	private SongPartScore(string songId, int songPartIndex, int score, int eventsInPart, int timeStamp, bool finished, int[] timing, int? fullyCorrectEvents = null) : base(songId, songPartIndex, score, finished) {
		EventsInPart = eventsInPart;
		TimeStamp = timeStamp;
		CorrectlyPlayedEventsByTiming = timing;
			
		int correctEvents = 0;
		for (int i = 0; i < timing.Length; i++) {
			correctEvents += CorrectlyPlayedEventsByTiming [i];
		}
			
		// Example: timing {3, 4, 1} sums to 8. With 6 fully correct, 2 are partial, and the total
		// is 6 + 0.5 * 2 = 7.
		int partiallyCorrect = fullyCorrectEvents.HasValue? correctEvents - fullyCorrectEvents.Value : 0;
		int fullyCorrect = correctEvents - partiallyCorrect;
		TotalCorrectlyPlayedEvents = Mathf.RoundToInt (fullyCorrect + PartiallyCorrectEventWeight * partiallyCorrect);

		// Runs after TotalCorrectlyPlayedEvents is set, because it reads it. Later changes to the
		// settable properties do not update the stars.
		StarCount = CalculateStarCount ();
	}

	[JsonProperty("nbEvents")]
	public int EventsInPart { get; set; }
	[JsonProperty("timing")]
	public int[] CorrectlyPlayedEventsByTiming { get; set; }
	[JsonProperty("time")]
	public int TimeStamp { get; set; }
		
	public int TotalCorrectlyPlayedEvents { get; private set; }
	[JsonProperty("partCount")]
	public int PartCount { get; private set; }
	[JsonProperty("instrument")]
	private string SongInstrument { get; set; }

	public KochavaMissionResultCollection TimingRecord {
		get {
			// Built once, on first read, from a non-empty timing array; it stays null while the
			// array is null or empty.
			if (timingRecord == null && CorrectlyPlayedEventsByTiming != null && CorrectlyPlayedEventsByTiming.Length > 0) {
				timingRecord = new KochavaMissionResultCollection (CorrectlyPlayedEventsByTiming);
			}
			return timingRecord;
		}
	}

	private int CalculateStarCount() {
		if (!PartFinishedSuccessfully) {
			return 0;
		}
		
		// A part with no events counts as perfect, which also keeps the ratio below from dividing
		// by zero.
		if (EventsInPart == 0) {
			return 4;
		}

		if (EventsInPart == TotalCorrectlyPlayedEvents) {
			return 4;
		}

		// if we have played 67+% of the events fully
		double ratio = (float)TotalCorrectlyPlayedEvents / (float)EventsInPart;
		if (ratio < 0.67f) {
			return 1;
		}

		// if we have played 80+% of the events fully
		if (ratio < 0.8f) {
			return 2;
		}
		
		// otherwise the score is 3 stars
		return 3;
	}

	public override string ToString() {
		return string.Format("SongId = {0}, SongPartIndex = {1}, Score = {2}, EventsInPart = {3}, StarCount = {4}, TotalCorrectlyPlayedEvents = {5}, part count = {6}, instrument = {7}",
			SongId, SongPartIndex, Score, EventsInPart, StarCount, TotalCorrectlyPlayedEvents, PartCount, SongInstrument);
	}
}
