/*
 * Converts between tick counts in the tab and horizontal widths in the editor, using the tab's
 * ticks per quarter and a width per quarter read from a delegate on every call, so a change in
 * that width takes effect without rebuilding. It also gives the total width up to the end of the
 * last measure, a measure's width from the time signature, and a horizontal bounds test for
 * elements. SetTab and SetTimeSignature change the inputs used by later calls.
 */
using System.Linq;
using UnityEngine;
using MusicScore;

public class TickWidthConverter
{
    #region Functions

    private MusicScoreTab tab;
    private TimeSignature timeSignature;

    public TickWidthConverter(MusicScoreTab tab, System.Func<float> widthPerQuarter, TimeSignature timeSignature)
    {
        this.tab = tab;
        widthPerQuarterMethod = widthPerQuarter;
        this.timeSignature = timeSignature;
    }

    private System.Func<float> widthPerQuarterMethod { get; set; }

    public void SetTab(MusicScoreTab tab) =>
        this.tab = tab;

    public void SetTimeSignature(TimeSignature timeSignature) => 
        this.timeSignature = timeSignature;

    #region TicksToWidth

    public float TicksToWidth(int ticks)
    {
        // With 100 per quarter and 480 ticks per quarter, 240 ticks give 50.
        float userInterfaceWidth = widthPerQuarterMethod.Invoke() * ((float) ticks / (float) tab.TicksPerQuarter);
        return userInterfaceWidth;
    }

    public float GetTotalWidth()
    {
        // Needs at least one measure, since Last throws on an empty sequence.
        int endTick = tab.TabMeasures.Last().GetMeasureEndTick(tab.TicksPerQuarter);

        double quarters = (double) endTick / tab.TicksPerQuarter;
        return (float) (quarters * widthPerQuarterMethod.Invoke());
    }

    #endregion

    #region WidthToTicks

    public int WidthToTicks(float width)
    {
        // Rounded to the nearest tick: a width of 50 gives 240 at the rates above. The result is
        // then clamped to 0 through 1,000,000, unlike WidthToInterval, which can return negative
        // values.
        int ticks = Mathf.RoundToInt(width / widthPerQuarterMethod.Invoke() * tab.TicksPerQuarter);

        if (ticks < 0)
        {
            ticks = 0;
        }

        if (ticks > 1000000)
        {
            ticks = 1000000;
        }

        return ticks;
    }

    #endregion

    #region IntervalToWidth

    public float IntervalToWidth(int interval)
    {
        float width = (float) interval / tab.TicksPerQuarter * widthPerQuarterMethod.Invoke();
        return width;
    }

    public float FractionalIntervalToWidth(float interval)
    {
        float width = interval / tab.TicksPerQuarter * widthPerQuarterMethod.Invoke();
        return width;
    }

    public int WidthToInterval(float width)
    {
        int interval = Mathf.RoundToInt(width / widthPerQuarterMethod.Invoke() * tab.TicksPerQuarter);
        return interval;
    }

    public float GetMeasureWidth()
    {
        return IntervalToWidth(timeSignature.GetMeasureDurationInTicks(tab.TicksPerQuarter));
    }

    #endregion

    public bool IsOutsideHorizontally(RectTransform rectTransform)
    {
        // An element at x -20 with width 60 has its centre at 10, so it still counts as inside.
        float centerX = rectTransform.anchoredPosition.x + rectTransform.GetSizeDeltaX() / 2f;
        
        // this measurement ensures if any edge / side of the tab event is out of the scope of the tab editor view (from left / right sides)

        return centerX < 0 || centerX > GetTotalWidth();
    }

#endregion Functions
}
