/*
 * Tracks one day's count against its goal. Completion is clamped to 0..1 and is 0 for a goal of
 * zero or less.
 */
using System;

public class DailyGoal : HistoryEntry {

	//--- Properties ---

	public int Count { get; set; }

	public int Goal { get; set; }

	public override float Completion => Goal <= 0.0f ? 0.0f : (Count >= Goal ? 1.0f : (float)Count / Goal);

	/// <summary>
	/// Integer division counts whole multiples of the goal. For example, Count 7 with Goal 3 gives
	/// 2.
	/// </summary>
	public override int TimesReached => Goal <= 0 ? 0 : Count / Goal;


	//--- Methods ---


	public float CompletionFor (int goal) {
		return ((float)Count / goal);
	}

	public override string ToString () {
		return String.Format("[DailyGoal: Count={0}, Goal={1}, Month={2}, MonthDay={3}, WeekDay={4}]", Count, Goal, Date.Month, Date.Day, WeekDay);
	}

}
