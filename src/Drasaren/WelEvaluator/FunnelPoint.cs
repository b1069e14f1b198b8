/*
 * Defines time-stamped lower and upper limits, and attaches a list of them to a Note through its
 * EvaluatorData property.
 */
namespace Drasaren.WelEvaluator
{
    using MusicScore;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
   

public struct FunnelPoint
{
    public TimeSpan time;
    public float limitBelow;
    public float limitAbove;

    public FunnelPoint(TimeSpan timestamp, float limitBelow, float limitAbove)
    {
        time = timestamp;
        this.limitBelow = limitBelow;
        this.limitAbove = limitAbove;
    }

    /// <summary>
    /// Keeps this point's time and widens the band. For example, limits (0.2, 0.5) merged with
    /// (0.1, 0.4) give (0.1, 0.5).
    /// </summary>
    public FunnelPoint MergeByChoosingMoreRelaxedLimits(FunnelPoint rhs)
    {
        return new FunnelPoint(
            time, 
            Mathf.Min(limitBelow, rhs.limitBelow),
            Mathf.Max(limitAbove, rhs.limitAbove));
    }
}

public static class FunnelAccessExtensions
{
    public static List<FunnelPoint> GetFunnel(this Note note)
    {
        // Returns null when EvaluatorData holds anything other than a List<FunnelPoint>.
        return note.EvaluatorData as List<FunnelPoint>;
    }

    public static void SetFunnel(
        this Note note, 
        List<FunnelPoint> funnel)
    {
        note.EvaluatorData = funnel;
    }
}
}
