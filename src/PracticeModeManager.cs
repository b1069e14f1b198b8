using System;

/// <summary>
/// Practice mode as the exercise's audio track sees it: whether the gameplay is in practice mode,
/// and the length of the measure at a time of the song (the loop's lead-in in practice mode).
/// </summary>
public static class PracticeModeManager
{
    public static bool Enabled
    {
        get
        {
            var controller = SingletonBehaviour<MainGameplayController>.Instance;
            return controller != null && controller.InPracticeMode;
        }
    }

    /// <summary>The length of the measure that holds the time (zero without a song or measures).</summary>
    public static TimeSpan GetMillisecondsPerMeasure(TimeSpan time)
    {
        var song = LanleTor.Instance.GetExerciseSong();
        var tempoTrack = song != null ? song.TempoTrack : null;
        if (tempoTrack == null)
        {
            return TimeSpan.Zero;
        }
        var starts = tempoTrack.CreateMeasureStartPositions();
        var index = tempoTrack.GetMeasureIndex(time);
        if (index >= 0 && index + 1 < starts.Count)
        {
            return starts[index + 1] - starts[index];
        }
        if (index > 0 && index < starts.Count)
        {
            return starts[index] - starts[index - 1];
        }
        return TimeSpan.Zero;
    }
}
