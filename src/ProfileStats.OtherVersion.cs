/*
 * Holds a player's play statistics per instrument, plus a summed Global entry. Initialize builds
 * the per-instrument map from a loosely typed dictionary, and GenerateStatsSummary formats each
 * entry and folds them all into Global. GenerateStatsSummary must run again after Stats is filled
 * by deserialization. Each PerInstrumentStats keeps raw counters and a FormattedStats map of
 * display strings with rich-text markup.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

public class ProfileStats
{
    public ProfileStats()
    {
    }

    public void Initialize(Dictionary<string, object> source)
    {
        Stats = new Dictionary<Instrument, PerInstrumentStats>();
        if (source != null)
        {
            foreach (var entry in source)
            {
                // Each value is round-tripped through JSON to turn the untyped object into
                // PerInstrumentStats, and Add throws if two keys parse to the same instrument. A
                // null source leaves Stats empty and Global all zeros.
                Stats.Add(InstrumentEx.Parse(entry.Key), JsonConvert.DeserializeObject<PerInstrumentStats>(JsonConvert.SerializeObject(entry.Value)));
            }
        }
        GenerateStatsSummary();
    }

    public void GenerateStatsSummary()
    {
        // Global starts fresh on each call, so repeated calls don't double-count; the + operator
        // adds each entry's counters into this new object in place.
        Global = new PerInstrumentStats();
        foreach (var instrumentStats in Stats)
        {
            instrumentStats.Value.MakePresentableStats();
            Global += instrumentStats.Value;
        }
        Global.MakePresentableStats();
    }

    [JsonProperty(PropertyName = "stats")]
    public Dictionary<Instrument, PerInstrumentStats> Stats { get; private set; }

    public PerInstrumentStats Global { get; private set; }

    public PerInstrumentStats this[Instrument source]
    {
        get
        {
            // A missing instrument is added to Stats with zero counters and formatted strings, so
            // reading the indexer changes the map; it does not update Global.
            if (Stats.ContainsKey(source) == false)
            {
                Stats[source] = new PerInstrumentStats();
                Stats[source].MakePresentableStats();
            }

            return Stats[source];
        }
    }

    public enum PrettyStatsType
    {
        PlayTime, PracticeTime, NotesAndChordsSuccessfullyPlayed, TotalPlayTime,
        ChordsSuccessfullyPlayed, NotesSuccessfullyPlayed
    }

    public class PerInstrumentStats
    {
        [JsonProperty(PropertyName = "song_stars_gained")]
        BunchOfRewards _songStarsGained = new BunchOfRewards();
        [JsonProperty(PropertyName = "syllabus_stars_gained")]
        BunchOfRewards _syllabusStarsGained = new BunchOfRewards();
        
        [JsonProperty(PropertyName = "tasks_completed"), JsonConverter(typeof(FloatToIntJsonConverter))]
        public int TasksCompleted { get; private set; }

        [JsonProperty(PropertyName = "play_time"), JsonConverter(typeof(FloatToIntJsonConverter))]
        public int PlayTime { get; private set; }
        [JsonProperty(PropertyName = "practice_time"), JsonConverter(typeof(FloatToIntJsonConverter))]
        public int PracticeTime { get; private set; }
        
        [JsonProperty(PropertyName = "notes_green"), JsonConverter(typeof(FloatToIntJsonConverter))]
        public int SuccessfulSingleNoteCount { get; private set; }
        [JsonProperty(PropertyName = "chords_green"), JsonConverter(typeof(FloatToIntJsonConverter))]
        public int SuccessfulStrummingChordCount { get; private set; }

        [JsonProperty(PropertyName = "chords_green_per_kind")]
        public Dictionary<string, int> SuccessfulStrummingChordCountByName { get; private set; }

        public BunchOfRewards SongStarsGained { get { return _songStarsGained; } }
        public BunchOfRewards SyllabusStarsGained { get { return _syllabusStarsGained; } }

        /// <summary>
        /// Filled by MakePresentableStats, which adds entries only for PlayTime, PracticeTime,
        /// TotalPlayTime and NotesAndChordsSuccessfullyPlayed, so lookups of the other two
        /// PrettyStatsType values find nothing.
        /// </summary>
        public Dictionary<PrettyStatsType, string> FormattedStats { get; private set; }

        public int SuccessfulNoteAndChordCount { get { return SuccessfulSingleNoteCount + SuccessfulStrummingChordCount; } }

        public void MakePresentableStats()
        {
            FormattedStats = new Dictionary<PrettyStatsType, string>();
            foreach (PrettyStatsType value in Enum.GetValues(typeof(PrettyStatsType)))
            {
                switch (value)
                {
                    case PrettyStatsType.PlayTime:
                        FormattedStats.Add(value, SecondsToPrettyDisplay(PlayTime));
                        break;
                    case PrettyStatsType.PracticeTime:
                        FormattedStats.Add(value, SecondsToPrettyDisplay(PracticeTime));
                        break;
                    case PrettyStatsType.TotalPlayTime:
                        FormattedStats.Add(value, SecondsToPrettyDisplay(PlayTime + PracticeTime));
                        break;
                    case PrettyStatsType.NotesAndChordsSuccessfullyPlayed:
                        FormattedStats.Add(value, ScoreToPrettyDisplay(SuccessfulNoteAndChordCount));
                        break;
                }
            }
        }

        private static string SecondsToPrettyDisplay(int Seconds)
        {
            TimeSpan timeSpan = TimeSpan.FromSeconds(Seconds);
            // Whole days are folded into hours and seconds are dropped: 90061 seconds is 1 day, 1
            // hour, 1 minute and 1 second, and shows as 25h 01m, with h and m in smaller text.
            return string.Format("<b>{0:D2}</b><size=32>h</size> <b>{1:D2}</b><size=32>m</size>", timeSpan.Days * 24 + timeSpan.Hours, timeSpan.Minutes);
        }

        /// <summary>
        /// Groups digits with spaces and shows no decimals, so 1234567 formats as 1 234 567.
        /// </summary>
        static System.Globalization.NumberFormatInfo _numberFormat = new System.Globalization.NumberFormatInfo
        {
            NumberGroupSeparator = " ",
            NumberDecimalDigits = 0
        };

        private static string ScoreToPrettyDisplay(int Number)
        {
            return string.Format(_numberFormat, "<b>{0:n}</b>", Number);
        }

        /// <summary>
        /// Adds right's counters into left and returns left itself, so left is changed; chord
        /// counts per name and FormattedStats are not summed.
        /// </summary>
        public static PerInstrumentStats operator +(PerInstrumentStats left, PerInstrumentStats right)
        {
            left.TasksCompleted += right.TasksCompleted;
            left.PracticeTime += right.PracticeTime;
            left.PlayTime += right.PlayTime;
            left.SuccessfulSingleNoteCount += right.SuccessfulSingleNoteCount;
            left.SuccessfulStrummingChordCount += right.SuccessfulStrummingChordCount;

            left._songStarsGained += right._songStarsGained;
            left._syllabusStarsGained += right._syllabusStarsGained;

            return left;
        }
        public class BunchOfRewards
        {
            [JsonProperty(PropertyName = "silver"), JsonConverter(typeof(FloatToIntJsonConverter))]
            public int Silver { get; private set; }
            [JsonProperty(PropertyName = "gold"), JsonConverter(typeof(FloatToIntJsonConverter))]
            public int Gold { get; private set; }
            /// <summary>
            /// Like the outer operator, this adds into left in place and returns it.
            /// </summary>
            public static BunchOfRewards operator +(BunchOfRewards left, BunchOfRewards right)
            {
                left.Silver += right.Silver;
                left.Gold += right.Gold;
                return left;
            }
        }
    }
}
