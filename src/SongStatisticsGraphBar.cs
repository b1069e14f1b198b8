/*
 * Graph bar whose length, when set, is never below 15, so a zero value still draws a bar.
 */
using UnityEngine;

public class SongStatisticsGraphBar : BarGraphBar 
{
    private const float MinLength = 15f;

    public override float Length
    {
        get
        {
            return base.Length;
        }
        protected set
        {
            base.Length = Mathf.Max(MinLength, value);
        }
    }
}
