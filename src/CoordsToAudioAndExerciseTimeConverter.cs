using System;

/// <summary>
/// Maps horizontal positions of the tab editor and its waveform to audio time through the score's
/// alignment: an audio time is a beat of the rolled-out score (the shared
/// MusicScoreAlignmentUtility.TimeGrid, else a grid made from the edited exercise), and a beat is
/// WidthPerQuarter units wide (read on each call, so zooming needs no update). Without any grid the
/// score plays at 120 beats a minute from audio time zero.
/// </summary>
public class CoordsToAudioAndExerciseTimeConverter
{
    private const double DefaultBeatsPerSecond = 2.0;

    private readonly Func<XmlExerciseData> exerciseData;
    private readonly Func<float> widthPerQuarter;

    public CoordsToAudioAndExerciseTimeConverter(Func<XmlExerciseData> exerciseData, Func<float> widthPerQuarter)
    {
        this.exerciseData = exerciseData;
        this.widthPerQuarter = widthPerQuarter;
    }

    private MusicScoreTimeGrid Grid
    {
        get
        {
            if (MusicScoreAlignmentUtility.TimeGrid != null)
            {
                return MusicScoreAlignmentUtility.TimeGrid;
            }
            var data = exerciseData == null ? null : exerciseData();
            return data == null ? null : data.CreateTimeGrid();
        }
    }

    public TimeSpan BeatsToAudioTime(double beats)
    {
        var grid = Grid;
        if (grid == null || grid.synchronizationPoints.Count == 0)
        {
            return TimeSpan.FromSeconds(beats / DefaultBeatsPerSecond);
        }
        return grid.GetAudioTimeForRolledOutBeatTime(beats);
    }

    public double AudioTimeToBeats(TimeSpan audioTime)
    {
        var grid = Grid;
        if (grid == null || grid.synchronizationPoints.Count == 0)
        {
            return audioTime.TotalSeconds * DefaultBeatsPerSecond;
        }
        return grid.GetRolledOutBeatForAudioTime(audioTime);
    }

    public float AudioTimeToXCoord(TimeSpan audioTime)
    {
        return (float)(AudioTimeToBeats(audioTime) * widthPerQuarter());
    }

    public TimeSpan XCoordToAudioTime(float x)
    {
        return BeatsToAudioTime(x / widthPerQuarter());
    }

    // The waveform visualizer's names for the same mappings (its x is anchored at the score start).

    public double GetCurrentWaveformVisualizerMeasurePosition_Beats(TimeSpan audioTime)
    {
        return AudioTimeToBeats(audioTime);
    }

    public TimeSpan ConvertFromBeatToAudioTime(double beats)
    {
        return BeatsToAudioTime(beats);
    }

    public float GetWaveformVisualizerAnchoredXPosition(TimeSpan audioTime)
    {
        return AudioTimeToXCoord(audioTime);
    }

    public TimeSpan GetWaveformVisualizerTimeFromAnchoredXPosition(float x)
    {
        return XCoordToAudioTime(x);
    }
}
