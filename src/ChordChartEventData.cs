using System;
using System.Linq;

/// <summary>
/// A chord of a chord chart as an exercise event: the chord's frets struck together (a string with a fret
/// of -1 is not played) over a time, named by the guitar chord shape its frets form (empty when no known
/// shape fits).
/// </summary>
internal class ChordChartEventData : ExerciseEventBase
{
    private ChordChartEventData() : base((ScoreData)null)
    {
    }

    public static ChordChartEventData FromFrets(sbyte[] frets, TimeSpan onsetTime, TimeSpan finishTime)
    {
        var data = new ChordChartEventData();
        data.type = Drasaren.WelEvaluator.ExerciseEventType.chord;
        data.time = TimeRange.FromStartAndEnd(onsetTime, finishTime);
        for (int s = 0; s < data.frets.Length && s < frets.Length; s++)
        {
            data.frets[s] = frets[s];
            data.actions[s] = frets[s] >= 0 ? ActionType.S : ActionType.None;
            data.durationsPerNote[s] = frets[s] >= 0 ? data.time.Duration : TimeSpan.Zero;
        }
        var chord = ChordLibrary.FindFretboardChordForFrets(data.frets.Select(f => (int)f).ToList(), ChordLibrary.CreateDefaultGuitarChordPrototypes());
        data.Name = chord == null ? string.Empty : chord.RootPitchClass.ToString().Replace("Sharp", "#") + chord.Type.DisplayString();
        return data;
    }

    /// <summary>The event, following the one before it (null for the first).</summary>
    public ExerciseEvent CreateTimedChordEvent(ExerciseEvent previousEvent) => WithName(previousEvent);
}
