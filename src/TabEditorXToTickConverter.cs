/*
 * Converts between horizontal score positions and ticks with x = tick / TicksPerQuarter ×
 * WidthPerQuarter, where WidthPerQuarter is the number of x units per quarter note. Callers can
 * swap the score and the time signature through setters, and later conversions use the new values.
 */
using System.Linq;
using MusicScore;
using UnityEngine;

public class TabEditorXToTickConverter
{
    MusicScoreTab musicScoreData;
    TimeSignature timeSignature;

    public TabEditorXToTickConverter(MusicScoreTab musicScoreData, float widthPerQuarter,
        TimeSignature timeSignature)
    {
        Instrument instrument = ProfileManager.CurrentInstrument;
        this.musicScoreData = MusicScoreTab.ConvertFromPart(Utilities
            .CreateDefaultEmptyScore(4, 96, instrument).Parts.First());
        this.musicScoreData = musicScoreData;
        WidthPerQuarter = widthPerQuarter;
        this.timeSignature = timeSignature;
    }

    public float WidthPerQuarter { get; set; }

    public void SetMusicScoreData(MusicScoreTab musicScoreData)
    {
        this.musicScoreData = musicScoreData;
    }

    public void SetTimeSignature(TimeSignature timeSignature)
    {
        this.timeSignature = timeSignature;
    }

    public float GetXPosFromTickWithoutImages(int tick)
    {
        // With width 100 and 96 ticks per quarter, tick 48 maps to x 50.
        return WidthPerQuarter * (tick / (float) musicScoreData.TicksPerQuarter);
    }

    public float GetXPosFromLastMeasureEndTick()
    {
        // Uses the end tick of the last measure. The score needs at least one measure, because
        // Last throws on an empty list.
        int lastTick = musicScoreData.TabMeasures.Last().GetMeasureEndTick(musicScoreData.TicksPerQuarter);
        double beats = (double) lastTick / musicScoreData.TicksPerQuarter;
        return (float)(beats * WidthPerQuarter);
    }

    public int GetTickFromXPosInScore(float xPosInScore)
    {
        // Rounds to the nearest tick. With width 100 and 96 ticks per quarter, x 130 gives 124.8,
        // which rounds to 125.
        int tick = Mathf.RoundToInt(xPosInScore / WidthPerQuarter * musicScoreData.TicksPerQuarter);
        // Ticks should never be less than 0
        if (tick < 0)
        {
            tick = 0;
        }
        // Maximum tick value is 1 million
        if (tick > 1000000)
        {
            tick = 1000000;
        }
        return tick;
    }

    public float GetXPosFromTickDurationWithoutImages(int durationInTicks)
    {
        return (float) durationInTicks / musicScoreData.TicksPerQuarter * WidthPerQuarter;
    }

    public float GetXDistFromTickDistWithoutImages(float distInTick)
    {
        return (distInTick / musicScoreData.TicksPerQuarter) * WidthPerQuarter;
    }

    /// <summary>
    /// Unlike GetTickFromXPosInScore, this result is not clamped, so a negative distance gives a
    /// negative tick count.
    /// </summary>
    public int GetTickFromXDist(float xDist)
    {
        return Mathf.RoundToInt(xDist / WidthPerQuarter * musicScoreData.TicksPerQuarter);
    }

    /// <summary>
    /// Width of one measure under the current time signature, in the same x units.
    /// </summary>
    public float GetWidthOfLoadedMeasures()
    {
        return GetXPosFromTickDurationWithoutImages(
            timeSignature.GetMeasureDurationInTicks(musicScoreData.TicksPerQuarter));
    }
}
