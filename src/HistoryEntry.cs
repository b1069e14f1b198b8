/*
 * Base entry for one dated day, giving its progress and the first letter of its weekday.
 */
using System;

public abstract class HistoryEntry {

	//--- Properties ---

	public DateTime Date { get; set; }

	public string WeekDay => Date.DayOfWeek.ToString().Substring(0,1);

	public abstract float Completion { get; }

	public abstract int TimesReached { get; }
}
