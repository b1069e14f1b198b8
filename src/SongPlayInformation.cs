/*
 * Describes a finished attempt at one song part, built either from live song data or by Json.NET.
 * It derives the correct-event total and the star rating once, at construction. Both public
 * constructors lead into the private one, which sums the per-timing matches, counts any matches
 * beyond a limit at half weight, and then computes StarCount from that total. TimingRecord wraps
 * the timing array lazily for reporting.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

public class SongPlayInformation : AbstractSongPlayInformation
{
	private KochavaMissionResultCollection _timingRecord;

	private const float AlmostWonReplacement = 0.5f;

	public SongPlayInformation(SongData song, int part, int score, int eventsInPart, DateTime timeStamp, bool finished, int[] eventMatches, int? totalEventLimit = null)
		: this(song.SongId, part, score, eventsInPart, (int)timeStamp.Subtract(new DateTime(1970, 1, 1)).TotalSeconds, finished, eventMatches, totalEventLimit)
	{
		// These are set after the chained constructor runs, so StarCount is already final here.
		PartCount = song.AuxData.PartCount;
		SongInstrument = InstrumentEx.ApiString(song.Instrument);
	}

	[JsonConstructor]
	public SongPlayInformation(int[] timing, string songId, int songPartId, int score, int nbEvents, int time, bool finished)
		: this(songId, songPartId, score, nbEvents, time, finished, timing)
	{
	}

	private SongPlayInformation(string songId, int part, int score, int eventsInPart, int timeStamp, bool finished, int[] eventMatches, int? totalEventLimit = null)
		: base(songId, part, score, finished)
	{
		EventsInPart = eventsInPart;
		TimeStamp = timeStamp;
		CorrectlyPlayedEventsByTiming = eventMatches;
		int totalMatches = 0;
		// eventMatches must be non-null, and its entries are summed across all timing buckets.
		for (int i = 0; i < eventMatches.Length; i++)
		{
			totalMatches += CorrectlyPlayedEventsByTiming[i];
		}
		int excessMatches = (totalEventLimit.HasValue ? Math.Max(0, totalMatches - totalEventLimit.Value) : 0);
		int matchesWithinLimit = totalMatches - excessMatches;
		// Example: matches of 4, 5 and 3 with a limit of 10 give a total of 12 and an excess of 2,
		// so the result is 10 + 1 = 11. Mathf.RoundToInt sends .5 to the even integer, so 10 + 0.5
		// becomes 10.
		TotalCorrectlyPlayedEvents = Mathf.RoundToInt((float)matchesWithinLimit + 0.5f * (float)excessMatches);
		StarCount = GetStarCount();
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

	public KochavaMissionResultCollection TimingRecord
	{
		get
		{
			// The record stays null, and is tried again on each get, while there is no timing
			// data.
			if (_timingRecord == null && CorrectlyPlayedEventsByTiming != null && CorrectlyPlayedEventsByTiming.Length > 0)
			{
				_timingRecord = new KochavaMissionResultCollection(CorrectlyPlayedEventsByTiming);
			}
			return _timingRecord;
		}
	}

	private int GetStarCount()
	{
		if (!PartFinishedSuccessfully)
		{
			return 0;
		}
		if (EventsInPart == 0)
		{
			return 4;
		}
		// Only an exact match gives 4 stars, and a total above EventsInPart falls through to 3.
		// Example: 11 of 15 is 0.733, which gives 2.
		if (EventsInPart == TotalCorrectlyPlayedEvents)
		{
			return 4;
		}
		float percentage = (float)TotalCorrectlyPlayedEvents / (float)EventsInPart;
		if (percentage < 0.67f)
		{
			return 1;
		}
		if (percentage < 0.8f)
		{
			return 2;
		}
		return 3;
	}

	public override string ToString()
	{
		return string.Format("SongId = {0}, SongPartIndex = {1}, Score = {2}, EventsInPart = {3}, StarCount = {4}, TotalCorrectlyPlayedEvents = {5}, part count = {6}, instrument = {7}", SongId, SongPartIndex, Score, EventsInPart, StarCount, TotalCorrectlyPlayedEvents, PartCount, SongInstrument);
	}
}
