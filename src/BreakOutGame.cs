/*
 * Break-out level data holding a tempo and a list of waves, with helpers for the length of a beat
 * and the longest enemy duration across all waves.
 */
using System.Collections.Generic;
using UnityEngine;

public class BreakOutGame : MinigameTaskBase
{
    public int BeatsPerMinute { get; set; }
    public List<BreakOutWave> Waves { get; set; }

    public float SecondsPerBeat
    {
        // At 120 BPM this gives 0.5 seconds per beat.
        get { return 60f / BeatsPerMinute; }
    }

    public int GetMaxBeatDuration()
    {
        if (Waves == null)
        {
            return 1;
        }

        int maxDuration = 1;
        for (int i = 0; i < Waves.Count; i++)
        {
            maxDuration = Mathf.Max(maxDuration, Waves[i].GetMaxBeatDuration());
        }

        return maxDuration;
    }
}
