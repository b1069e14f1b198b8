using System;
using System.Linq;
using MusicScore;
using UnityEngine;

/// <summary>
/// Maps horizontal positions in the tab editor to score ticks and back: one quarter note is
/// WidthPerQuarter units wide (read on each call, so zooming needs no update).
/// </summary>
public class CoordsToExerciseTimeConverter
{
    // Ticks are kept between 0 and one million.
    private const int MaxTick = 1000000;
    // Tempo of a score that names none (the MusicXML default).
    private const double DefaultQuarterNotesPerMinute = 120.0;

    private MusicScoreTab musicScoreTab;
    private readonly Func<float> widthPerQuarter;
    private TimeSignature timeSignature;

    public CoordsToExerciseTimeConverter(MusicScoreTab musicScoreTab, Func<float> widthPerQuarter, TimeSignature timeSignature)
    {
        this.musicScoreTab = musicScoreTab;
        this.widthPerQuarter = widthPerQuarter;
        this.timeSignature = timeSignature;
    }

    private float WidthPerQuarter
    {
        get { return widthPerQuarter(); }
    }

    private int TicksPerQuarter
    {
        get { return musicScoreTab.TicksPerQuarter; }
    }

    public void SetMusicScoreTab(MusicScoreTab musicScoreTab)
    {
        this.musicScoreTab = musicScoreTab;
    }

    public void SetTimeSignature(TimeSignature timeSignature)
    {
        this.timeSignature = timeSignature;
    }

    /// <summary>48 ticks at 96 a quarter and a width of 100 give 50.</summary>
    public float GetEditorContentXPositionFromTick(int tick)
    {
        return GetWidthFromTicks(tick);
    }

    public float TickToXCoord(int tick)
    {
        return GetWidthFromTicks(tick);
    }

    public float ConvertTicksToXCoordinates(int tick)
    {
        return GetWidthFromTicks(tick);
    }

    public float GetWidthFromTicks(float ticks)
    {
        return WidthPerQuarter * ticks / TicksPerQuarter;
    }

    /// <summary>The nearest tick to a position, kept between 0 and one million.</summary>
    public int XCoordToTick(float x)
    {
        return Mathf.Clamp(GetTicksFromWidth(x), 0, MaxTick);
    }

    /// <summary>The nearest number of ticks to a width; negative widths give negative ticks.</summary>
    public int GetTicksFromWidth(float width)
    {
        return Mathf.RoundToInt(width / WidthPerQuarter * TicksPerQuarter);
    }

    public int WidthToTicks(float width)
    {
        return GetTicksFromWidth(width);
    }

    /// <summary>Width of one measure in the current time signature.</summary>
    public float GetWidthOfOneMeasure()
    {
        return GetWidthFromTicks(timeSignature.GetMeasureDurationInTicks(TicksPerQuarter));
    }

    /// <summary>Position of the end of the last measure (0 for a tab without measures).</summary>
    public float GetEditorContentEndXPosition()
    {
        if (musicScoreTab.TabMeasures == null || musicScoreTab.TabMeasures.Count == 0)
            return 0f;
        return GetWidthFromTicks(musicScoreTab.TabMeasures.Last().GetMeasureEndTick(TicksPerQuarter));
    }

    public float GetTabEndXCoord()
    {
        return GetEditorContentEndXPosition();
    }

    public float GetTotalLength()
    {
        return GetEditorContentEndXPosition();
    }

    /// <summary>
    /// Score time in milliseconds at a position, following the tab's tempo changes (120 quarter
    /// notes a minute before the first one).
    /// </summary>
    public int CoordsToMilliseconds(float x)
    {
        int tick = XCoordToTick(x);
        double milliseconds = 0;
        int segmentStart = 0;
        double quarterNotesPerMinute = DefaultQuarterNotesPerMinute;
        var changes = musicScoreTab.TempoChanges == null
            ? Enumerable.Empty<MusicChangeEvent<Tempo>>()
            : musicScoreTab.TempoChanges.Where(change => change.OnsetTick < tick).OrderBy(change => change.OnsetTick);
        foreach (var change in changes)
        {
            milliseconds += QuartersToMilliseconds(change.OnsetTick - segmentStart, quarterNotesPerMinute);
            segmentStart = change.OnsetTick;
            quarterNotesPerMinute = change.Item.QuarterNotesPerMinute;
        }

        milliseconds += QuartersToMilliseconds(tick - segmentStart, quarterNotesPerMinute);
        return (int)Math.Round(milliseconds);
    }

    private double QuartersToMilliseconds(int ticks, double quarterNotesPerMinute)
    {
        return (double)ticks / TicksPerQuarter * 60000.0 / quarterNotesPerMinute;
    }
}
