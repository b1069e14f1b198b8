/*
 * One break-out wave, with enemies, power-ups, a text and a beat delay, plus the longest enemy
 * beat duration.
 */
using System.Collections.Generic;
using UnityEngine;

public class BreakOutWave
{
    public List<BreakOutEnemy> Enemies { get; set; }
    public List<BreakOutPowerUp> Powerups { get; set; }
    public string Text { get; set; }
    public int BeatDelay { get; set; }

    public int GetMaxBeatDuration()
    {
        if (Enemies == null)
        {
            return 1;
        }

        // Starting at 1 keeps the result at least 1, even for an empty list or zero durations.
        int maxDuration = 1;
        for (int i = 0; i < Enemies.Count; i++)
        {
            maxDuration = Mathf.Max(maxDuration, Enemies[i].BeatDuration);
        }

        return maxDuration;
    }
}
