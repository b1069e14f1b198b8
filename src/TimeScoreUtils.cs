/*
 * Adjusts the measure count of a tab so that it ends near a given audio time. The time grid
 * converts beats to audio time. Adding appends measures that copy the last measure's time
 * signature until the tab's end reaches the target. Removing drops trailing measures that start
 * after the target and hold no events, keeping at least four.
 */
using System;
using System.Linq;
using UnityEngine;

public static class TimeScoreUtils
{
    public static int AddMeasuresUntil(MusicScore.MusicScoreTab tab, TimeSpan endTime, MusicScoreTimeGrid timeGrid)
    {
        // Last() throws if the tab has no measures. Every appended measure uses this measure's
        // duration and time signature.
        var lastMeasure = tab.TabMeasures.Last();
        var measureDuration = MusicScore.TimeSignatureExtensions.MeasureDurationInQuarterNotes(lastMeasure);
        var measureEndBeat = tab.TicksToQuarterNoteBeats(lastMeasure.GetMeasureEndTick(tab.TicksPerQuarter));
        var timeForRolledOutBeatTime = timeGrid.GetAudioTimeForRolledOutBeatTime(measureEndBeat);
        var addedCount = 0;
        // For example, with 4-beat measures ending at beat 16, where the grid maps beat 20 to 9.4
        // s and beat 24 to 11.2 s, an endTime of 10 s adds two measures.
        while (timeForRolledOutBeatTime < endTime)
        {
            tab.TabMeasures.Add(new MusicScore.TabMeasure(new MusicScore.TimeSignature(lastMeasure.Time)));
            measureEndBeat += measureDuration;
            timeForRolledOutBeatTime = timeGrid.GetAudioTimeForRolledOutBeatTime(measureEndBeat);
            ++addedCount;
        }

        // Start ticks are recomputed after the loop so the appended measures get valid positions.
        tab.UpdateMeasureStartTicks();
        return addedCount;
    }

    public static int RemoveMeasuresAfter(MusicScore.MusicScoreTab tab, TimeSpan endTime, MusicScoreTimeGrid timeGrid)
    {
        int? lastEventEndTick = new int?();
        if (tab.TabEvents.Any())
        {
            // The latest event end; measures that start before it are never removed.
            lastEventEndTick = tab.TabEvents.Max(tabEvent => tabEvent.EndTick);
        }

        System.Func<bool> canRemoveLastMeasure = () =>
        {
            // Keeps at least four measures, however early endTime is.
            if (tab.TabMeasures.Count <= 4)
            {
                return false;
            }

            var measureStartTick = tab.TabMeasures.Last().MeasureStartTick;
            // A measure that starts exactly at the last event's end tick can still be removed.
            if (lastEventEndTick.HasValue && lastEventEndTick.Value > measureStartTick)
            {
                return false;
            }

            var timeForRolledOutBeatTime = timeGrid.GetAudioTimeForRolledOutBeatTime(tab.TicksToQuarterNoteBeats(measureStartTick));
            // Only measures that start strictly after endTime are dropped.
            return timeForRolledOutBeatTime > endTime;
        };
        var removedCount = 0;
        while (canRemoveLastMeasure())
        {
            tab.TabMeasures.RemoveAt(tab.TabMeasures.Count - 1);
            ++removedCount;
        }

        return removedCount;
    }
}
