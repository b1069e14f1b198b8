/*
 * Keeps a JSON-serialized list of entries, with the first entry as the current one, plus highscore
 * stats.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

public class WeeklyStatisticsLog<T> : StatisticsLog where T : HistoryEntry, new() {

	//--- Properties ---

	[JsonProperty("log")]
	public List<T> Log { get; private set; }

	[JsonProperty("stats")]
	public HighscoreEntry Stats { get; private set; }

	public T Current => Log[0];

	protected override HistoryEntry BaseCurrent => Current;

	//--- Methods ---

	public override void Initialize() {
		var currentDay = new DateTime(DateTime.Now.Year, StartMonth, StartDayMonth);

		// Null slots get a new entry, and dates count back one day per index: index 0 is the start
		// date and index 1 the day before.
		for(int i = 0; i < Log.Count; i++) {
			if (Log[i] == null)
				Log[i] = new T();

			var day = Log[i];
			day.Date = new DateTime(currentDay.Year, currentDay.Month, currentDay.Day);
			currentDay = currentDay.AddDays(-1);
		}
	}
}
