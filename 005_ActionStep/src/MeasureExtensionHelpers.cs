using MusicScore;
using System.Linq;
using System;

public static class MeasureExtensionHelpers
{
	/// <summary>
	/// Requires at least one measure. Appends measures with the last measure's time signature,
	/// stepping by its length in quarter notes, until the score end reaches duration. Returns how
	/// many were added.
	/// </summary>
	public static int AddMeasuresToCoverDuration(MusicScore.MusicScoreTab tab, TimeSpan duration, MusicScoreTimeGrid timeGrid)
	{
		MusicScore.TabMeasure TabMeasure = tab.TabMeasures.Last();
		float lengthInQuarterNotesMultiplier = (float)TabMeasure.MeasureDurationInQuarterNotes();
		double num = tab.TicksToQuarterNoteBeats(TabMeasure.GetMeasureEndTick(tab.TicksPerQuarter));
		TimeSpan audioTimeForRolledOutBeatTime = timeGrid.GetAudioTimeForRolledOutBeatTime(num);
		int result = 0;
		while (audioTimeForRolledOutBeatTime < duration)
		{
			tab.TabMeasures.Add(new MusicScore.TabMeasure(new MusicScore.TimeSignature(TabMeasure.Time)));
			num += (double)lengthInQuarterNotesMultiplier;
			audioTimeForRolledOutBeatTime = timeGrid.GetAudioTimeForRolledOutBeatTime(num);
			result++;
		}
		// Start ticks are refreshed once, after all additions.
		tab.UpdateMeasureStartTicks();
		return result;
	}

	/// <summary>
	/// Drops trailing measures while more than four remain. Each dropped measure must start at or
	/// after the latest event end and map beyond duration. Returns the count removed.
	/// </summary>
	public static int RemoveEmptyMeasuresBeyondDuration(MusicScore.MusicScoreTab tab, TimeSpan duration, MusicScoreTimeGrid timeGrid)
	{
		int? num = null;
		if (tab.TabEvents.Any())
		{
			num = (from tabEvent in tab.TabEvents
			select tabEvent.EndTick).Max();
		}
		Func<bool> func = () => tab.TabMeasures.Count > 4 && (!num.HasValue || num.Value <= tab.TabMeasures.Last().MeasureStartTick) && timeGrid.GetAudioTimeForRolledOutBeatTime(tab.TicksToQuarterNoteBeats(tab.TabMeasures.Last().MeasureStartTick)) > duration;
		int result = 0;
		while (func())
		{
			tab.TabMeasures.RemoveAt(tab.TabMeasures.Count - 1);
			result++;
		}
		return result;
	}
}
