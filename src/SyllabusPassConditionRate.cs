/*
 * Totals correctly played and overall events across a list of song play records and checks them
 * against a required ratio. Parse builds an instance and stores SuccessRatio; with zero events
 * that float division gives NaN.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class SyllabusPassConditionRate
{
    private SyllabusPassConditionRate(List<SongPlayInformation> conditions, float ratio)
    {
        this.ratio = ratio;

        TotalCorrectlyPlayedEvents = conditions.Sum(s => s.TotalCorrectlyPlayedEvents);
        TotalEvents = conditions.Sum(s => s.EventsInPart);
    }

    public float SuccessRatio { get; private set; }

    public int TotalCorrectlyPlayedEvents { get; private set; }

    public int TotalEvents { get; private set; }

    public static SyllabusPassConditionRate Parse(List<SongPlayInformation> conditions, float ratio)
    {
        SyllabusPassConditionRate partRate = new SyllabusPassConditionRate(conditions, ratio);
        partRate.ComputeRatio();

        return partRate;
    }

    private void ComputeRatio()
    {
        SuccessRatio = (float)TotalCorrectlyPlayedEvents / TotalEvents;
    }

    public bool Passed
    {
        get { return MoreNotesNeededToPass == 0; }
    }

    public int MoreNotesNeededToPass
    {
        get
        {
            // Example: ratio 0.8 over 11 events needs ceil(8.8) = 9; with 7 correct this returns
            // 2, and with exactly 9 it returns 0, so Passed is true.
            int minEvents = Mathf.CeilToInt(ratio * TotalEvents);
            int moreEvents = minEvents - TotalCorrectlyPlayedEvents;
            return TotalCorrectlyPlayedEvents > minEvents ? 0 : moreEvents;
        }
    }

    private float ratio;
}
