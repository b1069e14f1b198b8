/*
 * Extends a song's rating metadata with playing details read from a loosely typed dictionary, such
 * as one parsed from JSON, and can write most of them back out. The constructor reads only the
 * nested "meta" entry and sets each property only when its key is present, so absent keys leave
 * the defaults in place. ToDictionary skips tuning, capo, play count and rating values that are
 * unset or not positive, but always writes the transcription, events and license entries.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class NowPlayingData : RatingMeta
{
	public NowPlayingData()
	{
	}

	public NowPlayingData(Dictionary<string, object> fromDictionary)
		: base(fromDictionary)
	{
		// Without a "meta" entry, only the base class fields are filled.
		if (!fromDictionary.ContainsKey("meta"))
		{
			return;
		}
		Dictionary<string, object> dictionary = fromDictionary.Get<Dictionary<string, object>>("meta", false, null);
		if (dictionary.ContainsKey("tuning"))
		{
			List<object> tuningValues = dictionary.Get<List<object>>("tuning", false, null);
			Tuning = new sbyte[tuningValues.Count];
			for (int i = 0; i < tuningValues.Count; i++)
			{
				// Each entry is read as an int and then narrowed to sbyte, so tuning offsets must
				// lie within -128 to 127.
				Tuning[i] = (sbyte)tuningValues[i].Get<int>(false, 0);
			}
		}
		if (dictionary.ContainsKey("capo"))
		{
			Capo = dictionary.Get<int>("capo", false, 0);
		}
		if (dictionary.ContainsKey("playCount"))
		{
			PlayCount = dictionary.Get<int>("playCount", false, 0);
		}
		if (dictionary.ContainsKey("simplePlayCount"))
		{
			SimplePlayCount = dictionary.Get<int>("simplePlayCount", false, 0);
		}
		if (dictionary.ContainsKey("isTranscribed"))
		{
			IsChordsTranscribed = dictionary.Get<bool>("isTranscribed", true, false);
		}
		if (dictionary.ContainsKey("isMelodyTranscribed"))
		{
			IsMelodyTranscribed = dictionary.Get<bool>("isMelodyTranscribed", true, false);
		}
		if (dictionary.ContainsKey("isLicensed"))
		{
			bool flag3 = (IsLicensed = dictionary.Get<bool>("isLicensed", true, false));
		}
		// PitchRange stays null when pitch_range is absent, and this return ends the constructor,
		// so any later key has to be read above it.
		if (!dictionary.ContainsKey("pitch_range"))
		{
			return;
		}
		YLog.UnityLogger(YLog.Level.Info, "Found pitch_range!");
		PitchRange = dictionary.Get<PitchRangeData>("pitch_range", true, null);
	}

	public sbyte[] Tuning { get; set; }

	public int Capo { get; set; }

	[JsonConverter(typeof(FloatToIntJsonConverter))]
	public int PlayCount { get; set; }

	public int SimplePlayCount { get; set; }

	public bool IsTranscribed
	{
		get { return IsChordsTranscribed || IsMelodyTranscribed; }
	}

	public bool IsChordsTranscribed { get; set; }

	public bool IsMelodyTranscribed { get; set; }

	public List<int> EventsInParts { get; set; }

	public bool IsLicensed { get; set; }

	public PitchRangeData PitchRange { get; set; }

	public IDictionary ToDictionary()
	{
		var dictionary = new Dictionary<string, object>();
		if (Tuning != null)
		{
			dictionary.Add("tuning", Tuning);
		}
		if (Capo > 0)
		{
			dictionary.Add("capo", Capo);
		}
		if (PlayCount > 0)
		{
			dictionary.Add("playCount", PlayCount);
		}
		if (AverageRating.Value > 0f)
		{
			dictionary.Add("avgRating", AverageRating);
		}
		if (RatingsCount.Value > 0)
		{
			dictionary.Add("ratingsCount", RatingsCount);
		}
		dictionary.Add("isTranscribed", IsChordsTranscribed);
		dictionary.Add("isMelodyTranscribed", IsMelodyTranscribed);
		// EventsInParts is added even when it is null.
		dictionary.Add("eventsInParts", EventsInParts);
		dictionary.Add("isLicensed", IsLicensed);
		return dictionary;
	}
}
