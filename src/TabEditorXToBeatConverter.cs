using System;
using UnityEngine;

/// <summary>
/// Maps horizontal positions to audio time through the time grid's rolled-out beats, using
/// WidthPerQuarter units per beat.
/// </summary>
public class TabEditorXToBeatConverter
{
    public TabEditorXToBeatConverter(float widthPerQuarter)
    {
        WidthPerQuarter = widthPerQuarter;
    }

    public float WidthPerQuarter { get; set; }

    public float GetXForTime(TimeSpan targetTime)
    {
        return GetXPosFromTime(targetTime);
    }

    public TimeSpan GetTimeForX(float worldX)
    {
        // For example, x 300 at width 100 gives 3 rolled-out beats. A zero width yields infinity
        // or NaN.
        float rolledOutBeats = worldX / WidthPerQuarter;
        return MusicScoreAlignmentUtility.TimeGrid.GetAudioTimeForRolledOutBeatTime(rolledOutBeats);
    }

    public double GetBeatsForTime(TimeSpan targetTime)
    {
        return MusicScoreAlignmentUtility.TimeGrid.GetRolledOutBeatForAudioTime(targetTime);
    }

    public TimeSpan GetTimeForBeats(double beats)
    {
        return MusicScoreAlignmentUtility.TimeGrid.GetAudioTimeForRolledOutBeatTime(beats);
    }

    float GetXPosFromTime(TimeSpan targetTime)
    {
        // Get the rolled out beats for the time
        double rolledOutBeats = MusicScoreAlignmentUtility.TimeGrid.GetRolledOutBeatForAudioTime(targetTime);
        // Convert the number of beats to x offset: number of beats * beat width = units from origin point
        float xPos = (float)(rolledOutBeats * WidthPerQuarter);
        return xPos;
    }
}
