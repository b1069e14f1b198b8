/*
 * Pads or trims a tab's measure list to fit an audio duration, using the time grid to turn measure
 * boundaries into audio times.
 */
using MusicScore;
using System.Linq;
using System;

public static class MeasureExtensionHelpers
{
	/// <summary>
	/// The last measure must exist, since Last() throws on an empty list. Returns how many measures
	/// were added.
	/// </summary>
	public static int AddMeasuresToCoverDuration(MusicScore.MusicScoreTab tab, TimeSpan duration, MusicScoreTimeGrid timeGrid)
	{
		MusicScore.TabMeasure lastMeasure = tab.TabMeasures.Last();
		float lengthInQuarterNotesMultiplier = (float)lastMeasure.MeasureDurationInQuarterNotes();
		double endBeat = tab.TicksToQuarterNoteBeats(lastMeasure.GetMeasureEndTick(tab.TicksPerQuarter));
		TimeSpan audioTimeForRolledOutBeatTime = timeGrid.GetAudioTimeForRolledOutBeatTime(endBeat);
		int result = 0;
		// Each pass appends a measure with the last measure's time signature and moves the end
		// beat by that measure's length. For 4/4 that is 4 quarter notes, repeated until the end
		// maps to an audio time at or past the duration.
		while (audioTimeForRolledOutBeatTime < duration)
		{
			tab.TabMeasures.Add(new MusicScore.TabMeasure(new MusicScore.TimeSignature(lastMeasure.Time)));
			endBeat += (double)lengthInQuarterNotesMultiplier;
			audioTimeForRolledOutBeatTime = timeGrid.GetAudioTimeForRolledOutBeatTime(endBeat);
			result++;
		}
		// Recomputes start ticks so that the appended measures get their own positions.
		tab.UpdateMeasureStartTicks();
		return result;
	}

	public static int RemoveEmptyMeasuresBeyondDuration(MusicScore.MusicScoreTab tab, TimeSpan duration, MusicScoreTimeGrid timeGrid)
	{
		int? latestEventEndTick = null;
		if (tab.TabEvents.Any())
		{
			latestEventEndTick = (from tabEvent in tab.TabEvents
			select tabEvent.EndTick).Max();
		}
		// A trailing measure is removed only while more than four remain, no event ends after its
		// start, and its start maps past the duration. Start ticks need no update because only
		// measures at the end are removed.
		Func<bool> canRemoveLastMeasure = () => tab.TabMeasures.Count > 4 && (!latestEventEndTick.HasValue || latestEventEndTick.Value <= tab.TabMeasures.Last().MeasureStartTick) && timeGrid.GetAudioTimeForRolledOutBeatTime(tab.TicksToQuarterNoteBeats(tab.TabMeasures.Last().MeasureStartTick)) > duration;
		int result = 0;
		while (canRemoveLastMeasure())
		{
			tab.TabMeasures.RemoveAt(tab.TabMeasures.Count - 1);
			result++;
		}
		return result;
	}
}
