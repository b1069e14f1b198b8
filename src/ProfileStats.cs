/*
 * Holds per-instrument play statistics read from JSON plus a Global total summed across
 * instruments. Load or JSON deserialization fills Stats, then CalculateGlobal formats each
 * instrument's display strings and folds them into a fresh Global, so it must run again whenever
 * Stats changes. Instruments missing from Stats are created empty when read through the indexer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

public class ProfileStats
{
	public class InstrumentStats
	{
		public class StarCount
		{
			[JsonProperty("silver")]
			[JsonConverter(typeof(FloatToIntJsonConverter))]
			public int Silver { get; private set; }

			[JsonProperty("gold")]
			[JsonConverter(typeof(FloatToIntJsonConverter))]
			public int Gold { get; private set; }

			/// <summary>
			/// Changes target in place and returns it; other is left unchanged.
			/// </summary>
			public static StarCount Add(StarCount target, StarCount other)
			{
				target.Silver += other.Silver;
				target.Gold += other.Gold;
				return target;
			}
		}

		[JsonProperty("song_stars_gained")]
		private StarCount songStarsGained = new StarCount();

		[JsonProperty("syllabus_stars_gained")]
		private StarCount syllabusStarsGained = new StarCount();

		[JsonProperty("tasks_completed")]
		[JsonConverter(typeof(FloatToIntJsonConverter))]
		public int TasksCompleted { get; private set; }

		[JsonConverter(typeof(FloatToIntJsonConverter))]
		[JsonProperty("play_time")]
		public int PlayTime { get; private set; }

		[JsonConverter(typeof(FloatToIntJsonConverter))]
		[JsonProperty("practice_time")]
		public int PracticeTime { get; private set; }

		[JsonProperty("notes_green")]
		[JsonConverter(typeof(FloatToIntJsonConverter))]
		public int NotesCorreclyPlayed { get; private set; }

		[JsonProperty("chords_green")]
		[JsonConverter(typeof(FloatToIntJsonConverter))]
		public int ChordsCorreclyPlayed { get; private set; }

		/// <summary>Notes and chords played correctly, together.</summary>
		public int SuccessfulNoteAndChordCount { get { return NotesCorreclyPlayed + ChordsCorreclyPlayed; } }

		[JsonProperty("chords_green_per_kind")]
		public Dictionary<string, float> ChordsCorreclyPlayedPerKind { get; private set; }

		public StarCount SongStarsGained
		{
			get
			{
				return songStarsGained;
			}
		}

		public StarCount SyllabusStarsGained
		{
			get
			{
				return syllabusStarsGained;
			}
		}

		public Dictionary<StatType, string> FormattedStats { get; private set; }

		/// <summary>
		/// Rebuilds the map from scratch; only the five handled stat types get an entry, so
		/// ChordsCorrectlyPlayed has no text.
		/// </summary>
		public void FormatStats()
		{
			FormattedStats = new Dictionary<StatType, string>();
			StatType[] statTypes = (StatType[])Enum.GetValues(typeof(StatType));
			foreach (StatType statType in statTypes)
			{
				switch (statType)
				{
				case StatType.PlayTime:
					FormattedStats.Add(statType, FormatDuration(PlayTime));
					break;
				case StatType.PracticeTime:
					FormattedStats.Add(statType, FormatDuration(PracticeTime));
					break;
				case StatType.TotalPlayTime:
					FormattedStats.Add(statType, FormatDuration(PlayTime + PracticeTime));
					break;
				case StatType.NotesCorrectlyPlayed:
					FormattedStats.Add(statType, FormatCount(NotesCorreclyPlayed));
					break;
				case StatType.NotesAndChordsSuccessfullyPlayed:
					FormattedStats.Add(statType, FormatCount(NotesCorreclyPlayed + ChordsCorreclyPlayed));
					break;
				}
			}
		}

		/// <summary>
		/// FormatStats must have run first, otherwise FormattedStats is null and enumeration
		/// throws.
		/// </summary>
		public IEnumerator<KeyValuePair<StatType, string>> EnumerateFormattedStats()
		{
			foreach (KeyValuePair<StatType, string> pair in FormattedStats)
			{
				yield return pair;
			}
		}

		private static string FormatDuration(int seconds)
		{
			TimeSpan timeSpan = TimeSpan.FromSeconds(seconds);
			// Days fold into the hours, so 90061 s (1 day, 1 h, 1 min, 1 s) gives 25:01:01; no
			// separate day part ever shows.
			return string.Format("{0:D2}:{1:D2}:{2:D2}", timeSpan.Days * 24 + timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
		}

		private static string FormatCount(int count)
		{
			// With space grouping and no decimals, 1234567 becomes 1 234 567.
			return count.ToString("n", NumberFormat);
		}

		public static InstrumentStats Add(InstrumentStats target, InstrumentStats other)
		{
			// Like StarCount.Add, this mutates and returns target; the per-kind chord map and
			// formatted strings are not merged, so format again after summing.
			target.TasksCompleted += other.TasksCompleted;
			target.PracticeTime += other.PracticeTime;
			target.PlayTime += other.PlayTime;
			target.NotesCorreclyPlayed += other.NotesCorreclyPlayed;
			target.ChordsCorreclyPlayed += other.ChordsCorreclyPlayed;
			target.songStarsGained = StarCount.Add(target.songStarsGained, other.songStarsGained);
			target.syllabusStarsGained = StarCount.Add(target.syllabusStarsGained, other.syllabusStarsGained);
			return target;
		}
	}

	public enum StatType
	{
		PlayTime,
		PracticeTime,
		NotesCorrectlyPlayed,
		TotalPlayTime,
		ChordsCorrectlyPlayed,
		NotesAndChordsSuccessfullyPlayed
	}

	private static NumberFormatInfo NumberFormat = new NumberFormatInfo
	{
		NumberGroupSeparator = " ",
		NumberDecimalDigits = 0
	};

	[JsonProperty("stats")]
	public Dictionary<Instrument, InstrumentStats> Stats { get; private set; }

	public void Load(Dictionary<string, object> statsData)
	{
		Stats = new Dictionary<Instrument, InstrumentStats>();
		if (statsData != null)
		{
			foreach (KeyValuePair<string, object> item in statsData)
			{
				// Each raw value is serialized back to JSON and read as InstrumentStats to convert
				// the loose object; two keys that parse to the same instrument would make Add
				// throw.
				Stats.Add(InstrumentEx.Parse(item.Key), JsonConvert.DeserializeObject<InstrumentStats>(JsonConvert.SerializeObject(item.Value)));
			}
		}
		CalculateGlobal();
	}

	public void CalculateGlobal()
	{
		// A new Global on every call keeps repeated calls from adding the totals twice.
		Global = new InstrumentStats();
		foreach (KeyValuePair<Instrument, InstrumentStats> stat in Stats)
		{
			// Stats must already be non-null here; a server payload without a stats entry leaves
			// it null.
			stat.Value.FormatStats();
			Global = InstrumentStats.Add(Global, stat.Value);
		}
		Global.FormatStats();
	}

	public InstrumentStats Global { get; private set; }

	public InstrumentStats this[Instrument instrument]
	{
		get
		{
			// The created entry is all zeros and is not added into Global.
			if (!Stats.ContainsKey(instrument))
			{
				Stats[instrument] = new InstrumentStats();
				Stats[instrument].FormatStats();
			}
			return Stats[instrument];
		}
	}
}
